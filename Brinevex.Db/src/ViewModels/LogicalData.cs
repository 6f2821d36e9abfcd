/*
 * Holds the data-file and log-file names that the restore step reads from a backup's file list and
 * substitutes into the restore script.
 */
namespace Brinevex.Db.ViewModels
{
    public class LogicalData
    {
        private string _dataName;

        public string DataName
        {
            get => _dataName;
            set => _dataName = value;
        }

        private string _logName;

        public string LogName
        {
            get => _logName;
            set => _logName = value;
        }
    }
}
