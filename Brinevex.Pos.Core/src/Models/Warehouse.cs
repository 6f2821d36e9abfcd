/*
 * A warehouse whose Id can also be read or set as Uid; its name serves as its text.
 */
namespace Brinevex.Pos.Core.Models
{
    public class Warehouse
    {
        public object Id { get; set; }

        /// <summary>
        /// Same value as Id.
        /// </summary>
        public object Uid
        {
            get => Id;
            set => Id = value;
        }

        public string Name { get; set; }

        public override string ToString()
        {
            // Falls back to the full type name when Name is null.
            return Name ?? base.ToString();
        }
    }
}
