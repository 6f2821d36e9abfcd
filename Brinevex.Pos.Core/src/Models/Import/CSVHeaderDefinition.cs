/*
 * Describes one expected CSV column: its column name, display name and whether it is required.
 */
namespace Brinevex.Pos.Core.Models.Import
{
    public class CSVHeaderDefinition
    {
        public CSVHeaderDefinition()
        {

        }

        public CSVHeaderDefinition(string columnName, string displayName) : this()
        {
            this.ColumnName = columnName;
            this.DisplayName = displayName;
        }

        /// <summary>
        /// Chains to the two-argument constructor, which chains to the parameterless one; the
        /// shorter forms leave IsRequired false.
        /// </summary>
        public CSVHeaderDefinition(string columnName, string displayName, bool isRequired) : this(columnName, displayName)
        {
            this.IsRequired = isRequired;
        }

        public string ColumnName { get; set; }

        public string DisplayName { get; set; }

        public bool IsRequired { get; set; }
    }
}
