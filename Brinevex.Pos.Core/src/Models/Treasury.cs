/*
 * A named treasury with a currency; ToString falls back to the type name when Name is null.
 */
namespace Brinevex.Pos.Core.Models
{
    public class Treasury
    {
        public virtual object Id { get; set; }

        public string Name { get; set; }

        public Currency Currency { get; set; }

        public override string ToString()
        {
            return this.Name ?? base.ToString();
        }
    }
}
