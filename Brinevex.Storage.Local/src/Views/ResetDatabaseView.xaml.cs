/*
 * Company-management view that backs up the database and then resets it, after an admin password
 * and a confirmation. The control is its own data context, so the XAML binds to BackupPath and
 * IsResetInProgress and gets change notifications through PropertyChanged. OnReset checks the
 * password and access level, then runs the backup and reset on a BackgroundWorker. The worker
 * shows a notification once the backup is done, and on completion either shows the error or
 * announces the reset and restarts the application. The reset button is enabled only while the
 * password box holds non-whitespace text, and it stays disabled while a reset runs.
 */
using Brinevex.Common.Logging;
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Common.Helpers;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Services;
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace Brinevex.Storage.Local.Views
{
    /// <summary>
    /// Interaction logic for ResetDatabaseView.xaml
    /// </summary>
    [Region("Company")]
    public partial class ResetDatabaseView : UserControl, IVisualPlugin, INotifyPropertyChanged
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private string _name;
        private string _backupPath;
        private bool _isResetInProgress;

        public event PropertyChangedEventHandler PropertyChanged;

        public ResetDatabaseView()
        {
            InitializeComponent();

            _name = Brinevex.Common.Text.TranslationService.GetTranslation("Management.Company.Reset");

            // Lets the XAML bindings resolve BackupPath and IsResetInProgress against this control
            // itself.
            this.DataContext = this;
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public string DisplayName
        {
            get
            {
                return _name;
            }
        }

        public int DisplayIndex
        {
            get
            {
                return 1000;
            }
        }

        public string BackupPath
        {
            get
            {
                // The default is used both on first read and whenever the path was set to null or
                // empty. For example, it becomes the user's Documents folder followed by
                // Brinevex\Backup.
                if (string.IsNullOrEmpty(_backupPath))
                {
                    _backupPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Brinevex\\Backup");
                }

                return _backupPath;
            }
            set
            {
                _backupPath = value;

                OnPropertyChanged("BackupPath");
            }
        }

        public bool IsResetInProgress
        {
            get
            {
                return _isResetInProgress;
            }
            set
            {
                _isResetInProgress = value;

                OnPropertyChanged("IsResetInProgress");
            }
        }

        /// <summary>
        /// Initialize plugin and resolve any required services
        /// </summary>
        public void Initialize()
        {
        }

        /// <summary>
        /// Runs in stages: authenticate, check the access level, confirm, then back up and reset
        /// off the UI thread; a failure at any check stops with a message before anything is
        /// written.
        /// </summary>
        private void OnReset(object sender, RoutedEventArgs e)
        {
            var service = BrinevexContainer.Resolve<IUserService>();

            // Only the typed password is passed, with null as the first argument; a null user
            // means the password was not accepted.
            var user = service.Authenticate(null, adminPasswrodBox.Password);

            if (user != null)
            {
                var maxAccessLevel = service.GetMaxAccessLevel();
                // The user must hold the highest access level the service reports; any lower level
                // is refused even with a valid password.
                if (user.AccessLevel < maxAccessLevel)
                {
                    ShowUnauthrozedMessage();
                    return;
                }

                var confirm = BrinevexContainer.Resolve<IDialogService>().ShowDialog(Brinevex.Common.Text.TranslationService.GetTranslation("Management.Company.Reset.PerformReset.Confirmation"), Brinevex.Common.Text.TranslationService.GetTranslation("Management.Company.Reset.PerformReset.Confirmation.Title"), MessageBoxButton.YesNo, DialogType.Warning);
                if (confirm == true)
                {
                    // Marks the view busy and disables the button until RunWorkerCompleted clears
                    // both, which prevents a second reset from starting.
                    IsResetInProgress = true;
                    btnReset.IsEnabled = false;

                    using (BackgroundWorker worker = new BackgroundWorker())
                    {
                        worker.WorkerReportsProgress = true;

                        // Runs on a worker thread. The backup always comes before the reset, so a
                        // failed backup throws before ResetDatabase is reached and the data is
                        // left untouched.
                        worker.DoWork += (s, ea) =>
                        {
                            try
                            {
                                var applicationService = BrinevexContainer.Resolve<IApplicationService>();

                                // The default folder under Documents may not exist yet, so it is
                                // created before the first backup is written there.
                                if (!Directory.Exists(BackupPath))
                                {
                                    Directory.CreateDirectory(BackupPath);
                                }

                                // Uses 24-hour time in the name; for example, a backup at 14:05
                                // ends in -14-05.db.
                                applicationService.BackupDatabase(Path.Combine(BackupPath, string.Format("Backup-{0}.db", DateTime.Now.ToString("yyyy-MM-dd-HH-mm"))));

                                // Progress value 1 is used only as a signal that the backup has
                                // finished, not as a percentage.
                                worker.ReportProgress(1);

                                Thread.Sleep(500);

                                applicationService.ResetDatabase(true, true);
                            }
                            catch (Exception ex)
                            {
                                logger.Error(ex);

                                // The exception is caught here and stored as the result, so it
                                // reaches RunWorkerCompleted through ea.Result rather than
                                // ea.Error.
                                ea.Result = ex;
                            }
                        };

                        // Runs on the UI thread, so it can publish the backup-completed
                        // notification before the reset begins.
                        worker.ProgressChanged += (s, ea) =>
                        {
                            if (ea.ProgressPercentage == 1)
                            {
                                EventAggregator.Instance.GetEvent<NotificationEvent>().Publish(new Notification(Brinevex.Common.Text.TranslationService.GetTranslation("Management.Company.Reset.Backup.Completed"), NotificationMessageType.Success));
                            }
                        };

                        // Re-enables the view in both outcomes; the application restarts only when
                        // no exception was stored as the result.
                        worker.RunWorkerCompleted += (s, ea) =>
                        {
                            IsResetInProgress = false;

                            btnReset.IsEnabled = true;

                            if (ea.Result != null && ea.Result is Exception)
                            {
                                EventAggregator.Instance.GetEvent<NotificationEvent>().Publish(new Notification((ea.Result as Exception).Message, NotificationMessageType.Error));
                            }
                            else
                            {
                                BrinevexContainer.Resolve<IDialogService>().ShowDialog(Brinevex.Common.Text.TranslationService.GetTranslation("Management.Company.Reset.Completed"), Brinevex.Common.Text.TranslationService.GetTranslation("Management.Company.Reset"), MessageBoxButton.OK, DialogType.Info);

                                // Restarts right after the info dialog is closed.
                                SystemHelper.Restart();
                            }
                        };

                        worker.RunWorkerAsync();
                    }
                }
            }
            else
            {
                ShowUnauthrozedMessage();
            }
        }

        private static void ShowUnauthrozedMessage()
        {
            EventAggregator.Instance.GetEvent<NotificationEvent>().Publish(new Notification(Brinevex.Common.Text.TranslationService.GetTranslation("Security.AccessDenied.Info"), NotificationMessageType.Error));
        }

        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            // Keeps the reset button disabled while the password is empty or only whitespace.
            btnReset.IsEnabled = !string.IsNullOrWhiteSpace(adminPasswrodBox.Password);
        }

        private void OnSelectBackupPath(object sender, RoutedEventArgs e)
        {
            using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                dialog.Description = Brinevex.Common.Text.TranslationService.GetTranslation("Management.Company.Reset.Backup.Path.Select");

                // Starts the browser at the current backup folder if it exists; the default folder
                // is created only by a reset, so it falls back to Documents.
                if (Directory.Exists(BackupPath))
                {
                    dialog.SelectedPath = BackupPath;
                }
                else
                {
                    dialog.SelectedPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                }

                dialog.ShowNewFolderButton = true;

                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // Set through the property so PropertyChanged updates the bound path display;
                    // if the dialog is cancelled, the path stays unchanged.
                    BackupPath = dialog.SelectedPath;
                }
            }
        }
    }
}
