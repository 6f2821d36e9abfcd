/*
 * A unit of measure known by its name; its text is the name, or empty text when the name is null.
 */
namespace Brinevex.Pos.Core.Models
{
    public class MeasurementUnit
    {
        public string Name { get; set; }

        public override string ToString()
        {
            return Name ?? string.Empty;
        }
    }
}
