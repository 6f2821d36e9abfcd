namespace Brinevex.Pos.ViewModels.Import
{
    /// <summary>
    /// A field that a CSV import fills, and the file's column mapped to it (none when
    /// MatchingColumnName is null). A field that is not required is always valid.
    /// </summary>
    public class CSVHeader : PropertyChangedNotifier
    {
        private string matchingColumnName;

        public CSVHeader(string columnName, string displayName)
        {
            ColumnName = columnName;
            DisplayName = displayName;
        }

        public string ColumnName { get; }

        public string DisplayName { get; }

        public string MatchingColumnName
        {
            get { return matchingColumnName; }
            set
            {
                matchingColumnName = value;
                OnPropertyChanged(nameof(MatchingColumnName));
                OnPropertyChanged(nameof(IsSelected));
                OnPropertyChanged(nameof(IsValid));
            }
        }

        public bool IsSelected => !string.IsNullOrEmpty(MatchingColumnName);

        public virtual bool IsValid => true;
    }

    /// <summary>
    /// A required field: valid only once a column of the file is mapped to it.
    /// </summary>
    public class ValidatedCSVHeader : CSVHeader
    {
        public ValidatedCSVHeader(string columnName, string displayName)
            : base(columnName, displayName)
        {
        }

        public override bool IsValid => IsSelected;
    }
}
