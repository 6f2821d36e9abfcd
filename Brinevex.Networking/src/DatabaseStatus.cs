/*
 * One row of the sys.databases query in SqlServerBrowserHelper, with the state codes SQL Server
 * reports.
 */
namespace Brinevex.Networking
{
    public class DatabaseStatus
    {
        public string Name { get; set; }

        public DatabaseState State { get; set; }

        public string StateDescription { get; set; }

        /// <summary>
        /// Every state other than Online, including Restoring or Recovering, counts as unhealthy.
        /// </summary>
        public bool IsHealthy => this.State == DatabaseState.Online;



        public bool IsAutoCloseOn { get; set; }

        public override string ToString()
        {
            return Name + " - " + StateDescription;
        }
    }


    public enum DatabaseState
    {
        Online = 0,
        Restoring = 1,
        Recovering = 2,
        RecoveryPending = 3,
        Suspect = 4,
        Emergency = 5,
        Offline = 6,
        Copying = 7,
        OfflineSecondary = 10
    }
}
