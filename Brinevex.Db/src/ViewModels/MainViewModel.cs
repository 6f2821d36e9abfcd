/*
 * A view model that lets the user pick a SQL Server instance, then create a database, restore one
 * from a .bak file, list database status, repair databases or toggle AUTO_CLOSE. Most operations
 * follow one pattern: a command sets IsBusy, a BackgroundWorker's DoWork runs SQL through a fresh
 * Connector built from the current Server, and RunWorkerCompleted clears IsBusy and reports
 * through Message and an error property. Server discovery is lazy: the first read of Servers
 * starts LoadServers, whose completion picks a server and then loads that server's database names.
 * Server and RestoreDatabaseServer read and write the same _server field, and IsBusy gates the
 * Create and Restore commands.
 */
using Brinevex.Data;
using Brinevex.Networking;
using Brinevex.Pos.Common;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.ViewModels;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace Brinevex.Db.ViewModels
{
    public class MainViewModel : ValidatedViewModel
    {
        private const string loadingLabel = "loading...";
        /// <summary>
        /// Format template: {0} is the database name with every "]" doubled, and {1} is ON or OFF;
        /// for a database "a]b" that is currently on, this gives "ALTER DATABASE [a]]b] SET
        /// AUTO_CLOSE OFF;".
        /// </summary>
        private const string autoCloseQuery = "ALTER DATABASE [{0}] SET AUTO_CLOSE {1};";
        /// <summary>
        /// One instance that the status worker clears and refills in place, so a bound view
        /// receives the Add notifications.
        /// </summary>
        private ObservableCollection<DatabaseStatus> _DatabaseStatuses = new ObservableCollection<DatabaseStatus>();

        public RelayCommand RefreshServers { get; set; }
        public RelayCommand CreateDatabase { get; set; }
        public RelayCommand RefreshDatabases { get; set; }
        public RelayCommand SelectBackupFile { get; set; }
        public RelayCommand RestoreDatabase { get; set; }
        public RelayCommand LoadStatus { get; set; }
        public RelayCommand RepairDatabase { get; set; }
        public RelayCommand RepairDatabaseWithDataLoss { get; set; }
        public RelayCommand ToggleAutoClose { get; set; }

        private List<string> _servers;
        private List<string> _databases;
        private string _server;
        private string _databaseName;
        private bool _IsCompleted;
        private bool _IsRestoreCompleted;
        private string _message;
        private string _errorMessage;
        private string _RestoreDatabaseName;
        private string _BackupFilePath;
        private string _RestoreErrorMessage;
        private string _RepairErrorMessage;
        /// <summary>
        /// True while a server scan is in flight; the Servers getter checks it so that repeated
        /// reads during the scan do not start a second scan.
        /// </summary>
        private bool _loadServersOnNextLoad;

        public MainViewModel()
        {
            DatabaseName = "Brinevex";

            RefreshServers = new RelayCommand(LoadServersCommand);
            RefreshDatabases = new RelayCommand(LoadDatabaseCommand);
            SelectBackupFile = new RelayCommand(SelectBackupFileCommand);

            // Create and Restore are the only commands with a CanExecute predicate, so only they
            // are disabled while busy or while required fields are empty.
            CreateDatabase = new RelayCommand(CreateDatabaseCommand, CanCreateDatabase);
            RestoreDatabase = new RelayCommand(RestoreDatabaseCommand, CanRestoreDatabase);
            LoadStatus = new RelayCommand(LoadStatusCommand);
            RepairDatabase = new RelayCommand(RepairDatabaseCommand);
            RepairDatabaseWithDataLoss = new RelayCommand(RepairDatabaseWithDataLossCommand);
            ToggleAutoClose = new RelayCommand(ToggleAutoCloseDatabaseCommand);
        }

        private bool CanCreateDatabase(object arg)
        {
            return IsFormValid();
        }

        private bool CanRestoreDatabase(object arg)
        {
            return IsRestoreFormValid();
        }

        /// <summary>
        /// Clearing the cache and raising the change makes the view read Servers again, and that
        /// getter starts a new scan because _servers is now null.
        /// </summary>
        private void LoadServersCommand(object obj)
        {
            _servers = null;

            OnPropertyChanged(nameof(Servers));
        }

        private void LoadDatabaseCommand(object obj)
        {
            LoadDatabases();
        }

        /// <summary>
        /// Clears the previous restore error before starting; the outcome comes back in
        /// Worker_RestoreDatabase_RunWorkerCompleted, which also clears IsBusy.
        /// </summary>
        private void RestoreDatabaseCommand(object obj)
        {
            IsBusy = true;
            RestoreErrorMessage = null;

            using (var worker = new BackgroundWorker())
            {
                worker.DoWork += Worker_RestoreDatabase_DoWork;
                worker.RunWorkerCompleted += Worker_RestoreDatabase_RunWorkerCompleted;
                worker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Only .bak files are offered, and cancelling the dialog leaves BackupFilePath unchanged.
        /// </summary>
        private void SelectBackupFileCommand(object obj)
        {
            var openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "Backup files (*.bak)|*.bak";

            if (openFileDialog.ShowDialog() == true)
            {
                BackupFilePath = openFileDialog.FileName;
            }
        }

        /// <summary>
        /// The name must start with a letter and end with a letter or digit, so it needs at least
        /// two characters: "Shop_1" passes, while "1Shop", "Shop-" and "A" fail. The check runs
        /// before IsBusy is set, so a rejected name leaves the form enabled.
        /// </summary>
        private void CreateDatabaseCommand(object obj)
        {
            var regex = new Regex(@"^[a-zA-Z][a-zA-Z0-9_-]*[a-zA-Z0-9]$");

            if (!regex.IsMatch(DatabaseName))
            {
                ErrorMessage = "Only letters (a-zA-Z), numbers (0-9), underscore (_) and hyphen(-) are allowed. ";
                    
                return;
            }

            IsBusy = true;
            ErrorMessage = null;

            using (var worker = new BackgroundWorker())
            {
                worker.DoWork += Worker_DoWork;
                worker.RunWorkerCompleted += Worker_RunWorkerCompleted;
                worker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Each statement gets its own connector, which is disposed afterwards; this is called from
        /// worker threads and, for AUTO_CLOSE, on the caller's thread.
        /// </summary>
        private void ExecuteQuery(string sql)
        {
            using (var connector = CreateConnector())
            {
                connector.Execute(sql);
            }
        }

        /// <summary>
        /// The connection string goes into a static Connector property, so it is rebuilt from
        /// whichever Server is current at each call; for example, Server "(.)" gives "Server=(.);
        /// Integrated security=SSPI; ...".
        /// </summary>
        private Connector CreateConnector()
        {
            var connector = new Connector();

            Connector.ConnectionString = $@"Server={Server}; Integrated security=SSPI; MultipleActiveResultSets=True; Connection Timeout=30;";

            return connector;
        }

        /// <summary>
        /// Only on success are Server, DatabaseName and a default cash register with Id 1 written
        /// to Config and saved; on error nothing is saved and IsCompleted is left unchanged.
        /// </summary>
        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            IsBusy = false;

            if (e.Error != null)
            {
                Message = "Error!";
                ErrorMessage = e.Error.Message;
                return;
            }

            IsCompleted = true;
            Message = "Completed.";

            // save configuration
            Configuration<Config>.Instance.Server = Server;
            Configuration<Config>.Instance.Database = DatabaseName;
            Configuration<Config>.Instance.CashRegister = new CashRegister() { Name = "Cash register", Id = 1 };

            Configuration<Config>.Instance.Save();
        }

        /// <summary>
        /// Creates the database and then runs the resource scripts T1 to T4 in order, substituting
        /// DatabaseName for [Path] in T1 and for [DatabaseName] in the others. An exception at any
        /// step skips the remaining steps and reaches Worker_RunWorkerCompleted as e.Error.
        /// </summary>
        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            Message = "Creating database...";
            var sql = "CREATE DATABASE [" + DatabaseName + "]";

            ExecuteQuery(sql);
            System.Threading.Thread.Sleep(100);

            ExecuteQuery(Properties.Resources.T1.Replace("[Path]", DatabaseName));

            Message = "Creating log device...";
            ExecuteQuery(Properties.Resources.T2.Replace("[DatabaseName]", DatabaseName));
            System.Threading.Thread.Sleep(100);

            Message = "Creating device...";
            ExecuteQuery(Properties.Resources.T3.Replace("[DatabaseName]", DatabaseName));
            System.Threading.Thread.Sleep(100);

            ExecuteQuery(Properties.Resources.T4.Replace("[DatabaseName]", DatabaseName));
        }

        /// <summary>
        /// Runs three lookups on one connection: the two path values for RestoreDatabaseName, then
        /// the logical file names listed inside the backup. It then fills every placeholder of the
        /// Restore template and executes the result on a second connection.
        /// </summary>
        private void Worker_RestoreDatabase_DoWork(object sender, DoWorkEventArgs e)
        {
            Message = "Starting restore...";

            string restoreSql = null;
            string logicalNameData = null;
            string logicalNameLog = null;

            using (var connector = CreateConnector())
            {
                logicalNameData = connector.SelectValue<string>(Properties.Resources.GetLogicalDataName.Replace("[DatabaseName]", RestoreDatabaseName));
                logicalNameLog = connector.SelectValue<string>(Properties.Resources.GetLogicalLogName.Replace("[DatabaseName]", RestoreDatabaseName));

                // A single LogicalData object supplies both the data and log logical names taken
                // from the backup file's list.
                var logicalData = connector.SelectEntity<LogicalData>(Properties.Resources.GetFileListQuery.Replace("[BackupFile]", BackupFilePath));
                restoreSql = Properties.Resources.Restore.Replace("[DatabaseName]", RestoreDatabaseName).Replace("[BackupFile]", BackupFilePath).Replace("[LogicalNameData]", logicalData.DataName).Replace("[LogicalNameDataPath]", logicalNameData).Replace("[LogicalNameLog]", logicalData.LogName).Replace("[LogicalNameLogPath]", logicalNameLog);
            }

            ExecuteQuery(restoreSql);
        }

        /// <summary>
        /// Exactly one of RestoreErrorMessage or IsRestoreCompleted is set, depending on whether
        /// DoWork threw.
        /// </summary>
        private void Worker_RestoreDatabase_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            IsBusy = false;

            if (e.Error != null)
            {
                Message = "Error!";
                RestoreErrorMessage = e.Error.Message;
            }
            else
            {
                Message = "Completed.";
                IsRestoreCompleted = true;
            }
        }

        /// <summary>
        /// IsBusy is set first so that the RestoreDatabaseServer setter, which is triggered here by
        /// the "Loading..." placeholder, skips LoadDatabases. The database placeholders are shown
        /// only when no restore database has been chosen yet.
        /// </summary>
        private void LoadServers()
        {
            IsBusy = true;
            _loadServersOnNextLoad = true;

            Message = "Please choose a database...";
            Server = RestoreDatabaseServer = "Loading...";

            if (RestoreDatabaseName == null)
            {
                Databases = new List<string>() { "Loading..." };
                RestoreDatabaseName = "Loading...";
            }

            using (var worker = new BackgroundWorker())
            {
                worker.DoWork += Worker_LoadServer_DoWork;
                worker.RunWorkerCompleted += Worker_LoadServers_RunWorkerCompleted;
                worker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Fetches the database names of RestoreDatabaseServer in the background; IsBusy stays set
        /// until Worker_LoadDatabases_RunWorkerCompleted.
        /// </summary>
        private void LoadDatabases()
        {
            IsBusy = true;

            using (var worker = new BackgroundWorker())
            {
                worker.DoWork += Worker_LoadDatabase_DoWork;
                worker.RunWorkerCompleted += Worker_LoadDatabases_RunWorkerCompleted;
                worker.RunWorkerAsync();
            }
        }

        public ObservableCollection<DatabaseStatus> DatabaseStatuses
        {
            get => _DatabaseStatuses;
            set => _DatabaseStatuses = value;
        }

        /// <summary>
        /// Also used after a successful repair to refresh the status list; its completion is what
        /// clears IsBusy in that case.
        /// </summary>
        private void LoadStatusCommand(object obj)
        {
            IsBusy = true;
            Message = "Loading status...";

            using (var worker = new BackgroundWorker())
            {
                worker.DoWork += Worker_LoadStatus_DoWork;
                worker.RunWorkerCompleted += Worker_LoadStatus_RunWorkerCompleted;
                worker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// The command parameter is cast to string and used as the database name.
        /// </summary>
        private void RepairDatabaseCommand(object databaseName)
        {
            Repair((string)databaseName, false);
        }

        private void RepairDatabaseWithDataLossCommand(object databaseName)
        {
            Repair((string)databaseName, true);
        }

        /// <summary>
        /// Uses the Repair2 template when data loss is allowed and Repair otherwise, substituting
        /// databaseName for [DatabaseName]. On error IsBusy is cleared here; on success it stays
        /// set while LoadStatusCommand reloads the status list and clears it.
        /// </summary>
        private void Repair(string databaseName, bool allowDataLoss)
        {
            IsBusy = true;
            RepairErrorMessage = null;

            using (var worker = new BackgroundWorker())
            {
                worker.DoWork += (s, e) =>
                {
                    Message = "Repairing...";
                    var sql = (allowDataLoss ? Properties.Resources.Repair2 : Properties.Resources.Repair)
                        .Replace("[DatabaseName]", databaseName);

                    ExecuteQuery(sql);
                };

                worker.RunWorkerCompleted += (s, e) =>
                {
                    var error = e.Error;
                    if (error != null)
                    {
                        Message = "Error!";
                        RepairErrorMessage = e.Error.Message;

                        IsBusy = false;
                        return;
                    }

                    LoadStatusCommand(null);
                };

                worker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Runs synchronously on the calling thread and sends the opposite of the row's current
        /// IsAutoCloseOn. Any exception is shown in Message, and the status list is not reloaded
        /// afterwards.
        /// </summary>
        private void ToggleAutoCloseDatabaseCommand(object databaseStatus)
        {
            try
            {
                ExecuteQuery(string.Format(autoCloseQuery, ((DatabaseStatus)databaseStatus).Name?.Replace("]", "]]"), ((DatabaseStatus)databaseStatus).IsAutoCloseOn ? "OFF" : "ON"));
            }
            catch (Exception ex)
            {
                Message = ex.Message;
            }
        }

        /// <summary>
        /// Returns null until the first scan completes; a read outside the designer starts a scan
        /// only when none has loaded and none is in flight.
        /// </summary>
        public List<string> Servers
        {
            get
            {
                if (_servers == null && !IsInDesignMode && !_loadServersOnNextLoad)
                {
                    LoadServers();
                }

                return _servers;
            }

            private set
            {
                _servers = value;
                OnPropertyChanged(nameof(Servers));
            }
        }

        /// <summary>
        /// Writes through RestoreDatabaseServer, so both properties share _server, and setting
        /// Server can therefore trigger LoadDatabases.
        /// </summary>
        [Required]
        public string Server
        {
            get => _server;
            set
            {
                RestoreDatabaseServer = value;
                OnPropertyChanged(nameof(Server));
            }
        }

        /// <summary>
        /// Database names are reloaded only when not busy and only for a value present in the
        /// scanned list, so a typed name that is not listed or the "Loading..." placeholder loads
        /// nothing.
        /// </summary>
        [Required]
        public string RestoreDatabaseServer
        {
            get => _server;
            set
            {
                if (_server != value)
                {
                    _server = value;

                    OnPropertyChanged(nameof(RestoreDatabaseServer));
                }

                OnPropertyChanged(nameof(RestoreDatabaseServer));

                if (IsBusy)
                {
                    return;
                }

                if (_servers?.Contains(value) == true)
                {
                    LoadDatabases();
                }
            }
        }

        [Required]
        public string DatabaseName
        {
            get => _databaseName;
            set
            {
                _databaseName = value;
                OnPropertyChanged(nameof(DatabaseName));
            }
        }

        public bool IsCompleted
        {
            get => _IsCompleted;
            set
            {
                _IsCompleted = value;
                OnPropertyChanged(nameof(IsCompleted));
            }
        }

        public bool IsRestoreCompleted
        {
            get => _IsRestoreCompleted;
            set
            {
                _IsRestoreCompleted = value;
                OnPropertyChanged(nameof(IsRestoreCompleted));
            }
        }

        public string Message
        {
            get => _message;
            set
            {
                _message = value;
                OnPropertyChanged(nameof(Message));
            }
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set
            {
                _errorMessage = value;
                OnPropertyChanged(nameof(ErrorMessage));
            }
        }

        [Required]
        public string RestoreDatabaseName
        {
            get => _RestoreDatabaseName;
            set
            {
                _RestoreDatabaseName = value;
                OnPropertyChanged(nameof(RestoreDatabaseName));
            }
        }

        [Required]
        public string BackupFilePath
        {
            get => _BackupFilePath;
            set
            {
                _BackupFilePath = value;
                OnPropertyChanged(nameof(BackupFilePath));
            }
        }

        public List<string> Databases
        {
            get => _databases;
            private set
            {
                _databases = value;
                OnPropertyChanged(nameof(Databases));
            }
        }

        public string RestoreErrorMessage
        {
            get => _RestoreErrorMessage;
            set
            {
                _RestoreErrorMessage = value;
                OnPropertyChanged(nameof(RestoreErrorMessage));
            }
        }

        public string RepairErrorMessage
        {
            get => _RepairErrorMessage;
            set
            {
                _RepairErrorMessage = value;
                OnPropertyChanged(nameof(RepairErrorMessage));
            }
        }

        public bool AutoSetup => App.IsAutoSetupEnabled;

        /// <summary>
        /// ToList enumerates the results on the worker thread, so the completion handler receives a
        /// ready List&lt;string&gt;.
        /// </summary>
        private void Worker_LoadDatabase_DoWork(object sender, DoWorkEventArgs e)
        {
            e.Result = SqlServerBrowserHelper.GetDatabases(RestoreDatabaseServer).ToList();
        }

        /// <summary>
        /// Keeps RestoreDatabaseName if the new list contains it and otherwise picks the first
        /// entry, or null when the list is empty; for example, ["A","B"] with current "Loading..."
        /// selects "A". On error the list is emptied and the message is put in RestoreErrorMessage.
        /// </summary>
        private void Worker_LoadDatabases_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            var error = e.Error;
            if (error == null)
            {
                Databases = e.Result as List<string>;

                if (!Databases.Any(d => d == RestoreDatabaseName))
                {
                    RestoreDatabaseName = Databases.FirstOrDefault();
                }
            }
            else
            {
                Databases = new List<string>();
                RestoreDatabaseName = null;

                IsBusy = false;

                Message = "Error!";
                RestoreErrorMessage = error.Message;
                return;
            }

            IsBusy = false;

            Message = "Completed.";
        }

        /// <summary>
        /// Waits 500 ms before querying the status of every database on Server.
        /// </summary>
        private void Worker_LoadStatus_DoWork(object sender, DoWorkEventArgs e)
        {
            Thread.Sleep(500);

            e.Result = SqlServerBrowserHelper.GetDatabaseStatus(Server).ToList();
        }

        /// <summary>
        /// The collection is cleared first, so a failed query leaves it empty while Message still
        /// reads "Completed.".
        /// </summary>
        private void Worker_LoadStatus_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            DatabaseStatuses.Clear();

            if (e.Error == null)
            {
                foreach (var item in e.Result as List<DatabaseStatus>)
                {
                    DatabaseStatuses.Add(item);
                }
            }

            Message = "Completed.";

            IsBusy = false;
        }

        #region Private methods

        private void Worker_LoadServer_DoWork(object sender, DoWorkEventArgs e)
        {
            // Distinct drops server names that the scan reports more than once.
            var servers = SqlServerBrowserHelper.GetServers().Distinct().ToList();

            e.Result = servers;
        }

        /// <summary>
        /// With auto setup enabled, ensures that an entry containing "(.)" exists and creates the
        /// list when the scan failed. It then prefers the first name containing "."; for example,
        /// ["HOST\SQL","(.)"] selects "(.)". Server is assigned while IsBusy is still set, so the
        /// setter does not reload, and the explicit LoadDatabases call at the end does that.
        /// </summary>
        private void Worker_LoadServers_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            var error = e.Error;
            if (error == null)
            {
                Servers = e.Result as List<string>;
            }

            if (App.IsAutoSetupEnabled)
            {
                if (_servers == null || !_servers.Any(s => s.Contains("(.)")))
                {
                    if (_servers == null)
                    {
                        Servers = new List<string>();
                    }

                    Servers.Add("(.)");
                }
            }

            Server = Servers?.FirstOrDefault(s => s.Contains(".")) ?? Servers?.FirstOrDefault();

            _loadServersOnNextLoad = false;

            Message = "Completed.";

            LoadDatabases();
        }

        /// <summary>
        /// Create stays disabled while busy or while either Server or DatabaseName is null or
        /// empty.
        /// </summary>
        private bool IsFormValid()
        {
            var isBusy = IsBusy;

            if (isBusy)
            {
                return false;
            }

            if (string.IsNullOrEmpty(Server) || string.IsNullOrEmpty(DatabaseName))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Restore additionally needs a target database name and a backup path, and it stays
        /// disabled while busy.
        /// </summary>
        private bool IsRestoreFormValid()
        {
            var isBusy = IsBusy;

            if (isBusy)
            {
                return false;
            }

            if (string.IsNullOrEmpty(Server) || string.IsNullOrEmpty(RestoreDatabaseName) || string.IsNullOrEmpty(BackupFilePath))
            {
                return false;
            }

            return true;
        }

        #endregion
    }
}
