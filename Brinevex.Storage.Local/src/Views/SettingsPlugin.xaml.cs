/*
 * A WPF settings page for database options: the auto-backup folder, a shortcut that opens the
 * database location in Explorer, and a manual backup. All edits go to a clone of the shared
 * configuration (ConfigInstance). The shared instance stays untouched until Save writes the clone
 * to storage and reloads the shared instance from it. The page is its own DataContext, so bindings
 * target its properties, and DirectoryPath raises PropertyChanged when the folder picker changes
 * it.
 */
using Brinevex.Common.Logging;
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Services;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using Brinevex.Pos.Common;
using Brinevex.Modularity.Infrastructure.Events;
using System.ComponentModel;

namespace Brinevex.Storage.Local.Views
{
    /// <summary>
    /// Interaction logic for SettingsPlugin.xaml
    /// </summary>
    public partial class SettingsPlugin : System.Windows.Controls.UserControl, INotifyPropertyChanged, ISettingsPlugin
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private static ILogger logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public SettingsPlugin()
        {
            // This clone is the copy that every edit on this page changes; the shared
            // configuration sees nothing until Save.
            ConfigInstance = Configuration<Config>.Instance.Clone() as Config;

            InitializeComponent();

            DataContext = this;
        }

        public bool IsRestartRequired => false;

        public bool IsDataConnectionChanged => false;

        public string DisplayName => TranslationService.GetTranslation("Settings.Database");

        public int DisplayIndex => 950;

        public bool AllowSaveAfterDataConnectionChange => true;

        public string DirectoryPath
        {
            // Forwards to the clone's auto-backup settings, so this getter depends on
            // ConfigInstance being set.
            get => AutoBackup.DirectoryPath;
            set
            {
                AutoBackup.DirectoryPath = value;

                // Notifies on this control so that bindings to DirectoryPath refresh after the
                // folder picker assigns a new value.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DirectoryPath)));
            }
        }

        public Config.AutoBackupSettings AutoBackup => ConfigInstance?.AutoBackup;

        public Config ConfigInstance { get; private set; }

        private void OnOpenDataDirectory(object sender, RoutedEventArgs e)
        {
            var connectionService = BrinevexContainer.Resolve<IConnectionService>() as Services.ConnectionService;

            // The "/select," argument opens the folder with the file highlighted. If the resolved
            // service is not this ConnectionService type, the path is null and the quotes are
            // empty.
            Process.Start("explorer.exe", string.Format("/select, \"{0}\"", connectionService?.GetDatabasePath()));
        }

        private void OnCreateBackup(object sender, RoutedEventArgs e)
        {
            var service = BrinevexContainer.Resolve<IApplicationService>();

            // Without an application service, clicking does nothing and no dialog appears.
            if (service != null)
            {
                try
                {
                    var fd = new Microsoft.Win32.SaveFileDialog();
                    fd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    // The "hh" format is the 12-hour clock, so a backup taken at 15:05 gets
                    // "-03-05" as its time part.
                    fd.FileName = "brinevex-database-" + DateTime.Now.ToString("yyyy-MM-dd-hh-mm") + ".db";

                    if (fd.ShowDialog() == true)
                    {
                        service.BackupDatabase(fd.FileName);

                        EventAggregator.Instance.GetEvent<NotificationEvent>().Publish(new Notification(TranslationService.GetTranslation("Settings.About.Database.Backup.Success"),
                            NotificationMessageType.Success));
                    }
                }
                catch (Exception ex)
                {
                    // Any failure from the dialog or the backup is logged and shown to the user as
                    // an error notification rather than thrown.
                    logger.Error(ex);

                    EventAggregator.Instance.GetEvent<NotificationEvent>().Publish(new Notification(ex.Message, NotificationMessageType.Error));
                }
            }
        }

        private void OnSelectDatabasePath(object sender, RoutedEventArgs e)
        {
            var fd = new FolderBrowserDialog();
            fd.Description = TranslationService.GetTranslation("Settings.Database.AutoBackup.DirectoryPath.Info");

            // Falls back to the user's Documents folder when no backup directory is set yet.
            fd.SelectedPath = AutoBackup.DirectoryPath ??
                Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            if (fd.ShowDialog() == DialogResult.OK)
                this.DirectoryPath = fd.SelectedPath;
        }

        public void Close()
        {
        }

        public void Initialize()
        {
        }

        public bool Save()
        {
            // Saves the clone first, then reloads the shared instance so it picks up the saved
            // values. Exceptions from either call propagate; otherwise the result is always true.
            ConfigInstance.Save();
            Configuration<Config>.Instance.Reload();

            return true;
        }
    }
}
