/*
 * Backs a database connection settings screen: it shows the server, database and cash register
 * held in the shared Config, lists the choices from SQL Server browsing and the cash register
 * service, and writes the selection back on Save. Each refresh runs on a BackgroundWorker.
 * IsLoading is set before the work starts and cleared in the completed handler, and every
 * command's CanExecute checks it, so the commands stay disabled while a load runs. Setting
 * Database from empty to a value starts a cash register reload. That reload connects with the
 * current Server, Database and the Config credentials.
 */
using Brinevex.Common.Logging;
using Brinevex.Common.Text;
using Brinevex.Data;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Services;
using Brinevex.Pos.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Input;

namespace Brinevex.Networking.ViewModels
{
    public class DatabaseSettingsViewModel : ViewModelBase
    {
        #region Fields

        private CashRegister _cashRegister;

        private bool _isLoading;

        private string _server;

        private string _database;

        private IEnumerable<string> _servers;

        private IEnumerable<string> _databases;

        private readonly object selectedCashRegisterId;

        /// <summary>
        /// Holds the server and database from construction time, which IsConnectionChanged compares
        /// against. They stay null in design mode.
        /// </summary>
        private readonly string selectedServer;

        private readonly string selectedDatabase;

        private ILogger logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Properties

        public RelayCommand RefreshCashRegisters { get; set; }

        public RelayCommand RefreshDatabases { get; set; }

        public RelayCommand RefreshServers { get; set; }

        public RelayCommand OptimizeDatabase { get; set; }

        #endregion        

        #region Constructors

        /// <summary>
        /// In design mode nothing runs, so CashRegisters and all four commands stay null.
        /// </summary>
        public DatabaseSettingsViewModel()
        {
            if (!IsInDesignMode)
            {
                this.CashRegisters = new ObservableCollection<CashRegister>();

                // Databases can only be refreshed once a server is set, and cash registers only
                // once both a server and a database are set.
                this.RefreshServers = new RelayCommand((x) => { LoadServers(); }, (obj) => { return !IsLoading; });
                this.RefreshCashRegisters = new RelayCommand((x) => { this.OnRefreshCashRegisters(); },
                    (obj) => { return !this.IsLoading && !string.IsNullOrEmpty(this.Database) && !string.IsNullOrEmpty(this.Server); });

                this.RefreshDatabases = new RelayCommand((x) => { this.OnRefreshDatabases(); },
                    (obj) => { return !this.IsLoading && !string.IsNullOrEmpty(this.Server); });
                this.OptimizeDatabase = new RelayCommand((x) => { this.OnOptimizeDatabase(); },
                    obj => !this.IsLoading);

                // The Database assignment goes through its setter while _database is still null. A
                // non-empty configured database therefore starts OnRefreshCashRegisters here.
                // CashRegisters must already exist, because the completed handler clears it.
                selectedServer = this.Server = Configuration<Config>.Instance.Server;
                selectedDatabase = this.Database = Configuration<Config>.Instance.Database;

                // The configured register is added on its own so the selection shows before any
                // list has loaded.
                if (Configuration<Config>.Instance.CashRegister != null)
                {
                    this.selectedCashRegisterId = Configuration<Config>.Instance.CashRegister.Id;
                    this.CashRegister = Configuration<Config>.Instance.CashRegister;
                    this.CashRegisters.Add(this.CashRegister);
                }
            }
        }

        #endregion

        #region Methods

        private void OnRefreshDatabases()
        {
            this.IsLoading = true;

            using (var worker = new BackgroundWorker())
            {
                worker.DoWork += (s, e) =>
                {
                    System.Threading.Thread.Sleep(500);
                    try
                    {
                        // e.Result is set before connecting, so a failed connection still leaves
                        // the list. If GetDatabases throws, e.Result stays null, Databases becomes
                        // null, and its getter falls back to the current database.
                        e.Result = SqlServerBrowserHelper.GetDatabases(this.Server).ToList();
                        this.ConnectToDatabase();
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex);
                    }
                };
                worker.RunWorkerCompleted += (s, e) =>
                 {
                     this.IsLoading = false;
                     this.Databases = e.Result as IEnumerable<string>;
                     // A database is picked only when none is set. That assignment goes through
                     // the setter, which then starts a cash register reload.
                     if (string.IsNullOrEmpty(this.Database))
                     {
                         this.Database = this.Databases?.FirstOrDefault();
                     }
                 };
                worker.RunWorkerAsync();
            }
        }

        private void OnRefreshCashRegisters()
        {
            using (var worker = new BackgroundWorker())
            {
                this.IsLoading = true;

                // The DoWork handler fills this local on the worker thread, and the completed
                // handler reads it. It stays null when connecting or loading fails.
                List<CashRegister> cashRegisters = null;

                worker.DoWork += (sender, e) =>
                {
                    System.Threading.Thread.Sleep(500);
                    try
                    {
                        ConnectToDatabase();
                        cashRegisters = BrinevexContainer.Resolve<ICashRegisterService>().GetCashRegisters().ToList();
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex);
                        // ShowError is needed here because this catch runs off the UI thread.
                        ShowError(ex);
                    }
                };
                worker.RunWorkerCompleted += (sender, e) =>
                {
                    // The list is always cleared, so a failed load leaves it empty.
                    this.CashRegisters.Clear();
                    if (cashRegisters != null)
                    {
                        cashRegisters.ForEach(cr => this.CashRegisters.Add(cr));

                        if (Configuration<Config>.Instance.CashRegister != null)
                        {
                            // If Config holds a register whose Id is not among the loaded ones,
                            // CashRegister keeps its previous value. For example, a configured Id
                            // 7 against loaded Ids 1 and 2 leaves the constructor's register
                            // selected.
                            if (cashRegisters.Any(x => x.Id.Equals(Configuration<Config>.Instance.CashRegister.Id)))
                            {
                                var cashRegister = cashRegisters.First(x => x.Id.Equals(Configuration<Config>.Instance.CashRegister.Id));

                                this.CashRegister = cashRegister;
                            }
                        }
                        else
                        {
                            this.CashRegister = cashRegisters.FirstOrDefault();
                        }
                    }

                    this.IsLoading = false;
                };

                worker.RunWorkerAsync();
            }
        }

        private void ConnectToDatabase()
        {
            // The connector is disposed as soon as Connect returns. Any exception from Connect
            // reaches the caller's catch.
            using (Connector connector = new Connector())
            {
                connector.Connect(this.Server, this.Database, Configuration<Config>.Instance.Username, Configuration<Config>.Instance.Password);
            }
        }

        private void ShowError(System.Exception ex)
        {
            // BeginInvoke queues the publish on the view model's dispatcher, so workers can report
            // errors without touching the UI thread themselves.
            base.Dispatcher.BeginInvoke(new Action(() =>
            {
                EventAggregator.Instance.GetEvent<NotificationEvent>().Publish(new Notification(ex.Message, NotificationMessageType.Error));
            }));
        }

        private void LoadServers()
        {
            this.IsLoading = true;

            using (var worker = new BackgroundWorker())
            {
                worker.DoWork += (s, e) =>
                    {
                        try
                        {
                            // Distinct drops duplicate server names. On failure e.Result stays
                            // null and Servers becomes null.
                            e.Result = SqlServerBrowserHelper.GetServers().Distinct().ToList();
                        }
                        catch (Exception ex)
                        {
                            logger.Error(ex);

                        }
                    };
                worker.RunWorkerCompleted += (s, e) =>
                    {
                        this.IsLoading = false;
                        this.Servers = e.Result as IEnumerable<string>;
                        // The first server is chosen only when none is set, so a configured server
                        // is kept.
                        if (string.IsNullOrEmpty(this.Server))
                        {
                            this.Server = this.Servers?.FirstOrDefault();
                        }
                    };
                worker.RunWorkerAsync();
            }
        }

        private void OnOptimizeDatabase()
        {
            this.IsLoading = true;

            using (var worker = new BackgroundWorker())
            {
                worker.DoWork += (s, e) =>
                    {
                        System.Threading.Thread.Sleep(500);

                        // There is no try here. BackgroundWorker hands any exception to e.Error,
                        // where the completed handler logs it and shows it.
                        BrinevexContainer.Resolve<IApplicationService>().OptimizeDatabase();
                    };
                worker.RunWorkerCompleted += (s, e) =>
                    {
                        this.IsLoading = false;

                        if (e.Error != null)
                        {
                            logger.Error(e.Error);

                            this.ShowNotification(e.Error.Message, NotificationMessageType.Error);
                        }
                        else
                        {
                            this.ShowNotification(TranslationService.GetTranslation("Settings.Database.Maintanance.Optimize.Success"), NotificationMessageType.Success);
                        }
                    };
                worker.RunWorkerAsync();
            }
        }

        #endregion

        #region Public Properties

        public ObservableCollection<CashRegister> CashRegisters { get; set; }

        public CashRegister CashRegister
        {
            get => this._cashRegister;
            set
            {
                // Change notification fires only when a different instance is assigned.
                if(_cashRegister != value)
                {
                    _cashRegister = value;
                    OnPropertyChanged(nameof(CashRegister));
                }
            }
        }

        public string Server
        {
            get => this._server;
            set
            {
                if (this._server != value)
                {
                    this._server = value;
                    base.OnPropertyChanged(nameof(Server));
                }
            }
        }

        public string Database
        {
            get => this._database;
            set
            {
                // This is read before the assignment. The reload runs only when Database goes from
                // null or empty to a value, including after it has been cleared; switching between
                // two names does not reload. The reload starts before PropertyChanged is raised.
                var wasEmpty = string.IsNullOrEmpty(this._database);

                if (this._database != value)
                {
                    this._database = value;

                    if (wasEmpty)
                    {
                        this.OnRefreshCashRegisters();
                    }

                    base.OnPropertyChanged(nameof(Database));
                }
            }
        }

        /// <summary>
        /// The SQL Server login of the settings, which ConnectToDatabase uses and Save keeps; empty
        /// for the Windows login.
        /// </summary>
        public string Username { get => Configuration<Config>.Instance.Username; set => Configuration<Config>.Instance.Username = value; }

        /// <summary>
        /// Like Username, this writes straight into the shared Config instance, so the value
        /// changes there before Save is called.
        /// </summary>
        public string Password { get => Configuration<Config>.Instance.Password; set => Configuration<Config>.Instance.Password = value; }

        public bool IsLoading
        {
            get => this._isLoading;
            set
            {
                // There is no equality check, so every set raises notification.
                // InvalidateRequerySuggested makes WPF re-evaluate each command's CanExecute
                // against the new value.
                this._isLoading = value;

                base.OnPropertyChanged(nameof(IsLoading));
                CommandManager.InvalidateRequerySuggested();
            }
        }

        public IEnumerable<string> Servers { get => this._servers; private set { this._servers = value; base.OnPropertyChanged(nameof(Servers)); } }

        public IEnumerable<string> Databases
        {
            get
            {
                // With no list loaded but a database known, the getter returns and caches a
                // one-item list. For example, a null _databases with Database "Sales" gives
                // ["Sales"], so the selection can still be shown.
                if (this._databases == null && !string.IsNullOrEmpty(this._database))
                {
                    this._databases = new[] { this._database };
                }

                return this._databases;
            }
            set
            {
                this._databases = value;

                this.OnPropertyChanged(nameof(Databases));
            }
        }

        /// <summary>
        /// Server and database are compared with their construction-time values. The register is
        /// compared by Id with the register currently in Config, so after Save the register part is
        /// false while the server and database parts still compare to the starting values.
        /// </summary>
        public bool IsConnectionChanged => this.Server != this.selectedServer || this.Database != this.selectedDatabase ||
            Brinevex.Pos.Core.Configuration<Config>.Instance?.CashRegister?.Id != this.CashRegister?.Id;

        #endregion

        public void Save()
        {
            try
            {
                // Only these three settings are copied here. Username and Password were already
                // written into the same instance by their setters, so the Save call persists them
                // too.
                Configuration<Config>.Instance.Server = this.Server;
                Configuration<Config>.Instance.Database = this.Database;
                Configuration<Config>.Instance.CashRegister = this.CashRegister;

                Configuration<Config>.Instance.Save();
            }
            catch (Exception ex)
            {
                // Errors are logged and shown as a notification but not rethrown, so the caller
                // cannot tell a failed Save from a successful one.
                logger.Error(ex);
                ShowError(ex);
            }
        }
    }
}
