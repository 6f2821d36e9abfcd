/*
 * Reports the outcome of a database backup: a success flag, a file path or an error message.
 */
namespace Brinevex.Pos.Core.Models
{
    public class BackupDatabaseResult
    {
        public bool Success { get; set; }
        public string Path { get; set; }
        public string ErrorMessage { get; set; }
    }
}
