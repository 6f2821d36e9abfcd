/*
 * Settings panel for the SystemSettings region that lets the user find the local database file and
 * save a copy of it. Opening the data directory resolves the connection service and starts
 * Explorer with the database file selected. Creating a backup asks for a target file through a
 * save dialog, passes it to the application service and reports success or any exception as a
 * notification. Initialize is empty, so each click resolves its service from the container when it
 * runs.
 */
using Brinevex.Common.Logging;
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Services;
using Brinevex.Storage.Local.Services;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace Brinevex.Storage.Local.Views
{
    /// <summary>
    /// Interaction logic for DatabaseLocationSettingsPlugin.xaml
    /// </summary>
    [Region("SystemSettings")]
    public partial class DatabaseLocationSettingsPlugin : UserControl, IPlugin
    {
        private static ILogger logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public DatabaseLocationSettingsPlugin()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Initialize plugin and resolve any required services
        /// </summary>
        public void Initialize()
        {
        }

        private void OnOpenDataDirectory(object sender, RoutedEventArgs e)
        {
            // The `as` cast gives null if the registered connection service is another
            // implementation, and the `?.` call then puts nothing between the quotes of the
            // Explorer argument.
            ConnectionService service = BrinevexContainer.Resolve<IConnectionService>() as ConnectionService;

            Process.Start("explorer.exe", string.Format("/select, \"{0}\"", service?.GetDatabasePath()));
        }

        private void OnCreateBackup(object sender, RoutedEventArgs e)
        {
            var service = BrinevexContainer.Resolve<IApplicationService>();

            // If no application service is resolved, the click does nothing and shows no message.
            if (service != null)
            {
                try
                {
                    Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();

                    dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

                    // Proposes a timestamped name such as brinevex-database-yyyy-MM-dd-hh-mm.db;
                    // the user can still change it in the dialog.
                    dialog.FileName = string.Format("brinevex-database-{0}.db", DateTime.Now.ToString("yyyy-MM-dd-hh-mm"));

                    if (dialog.ShowDialog() == true)
                    {
                        // The success notification is published only after this call returns, so a
                        // failed backup never reports success.
                        service.BackupDatabase(dialog.FileName);

                        EventAggregator.Instance.GetEvent<NotificationEvent>().Publish(new Notification(Brinevex.Common.Text.TranslationService.GetTranslation("Settings.About.Database.Backup.Success"), NotificationMessageType.Success));
                    }
                }
                catch (Exception ex)
                {
                    // Errors from the dialog or the backup are logged and also shown to the user
                    // as an error notification instead of being rethrown.
                    logger.Error(ex);

                    EventAggregator.Instance.GetEvent<NotificationEvent>().Publish(new Notification(ex.Message, NotificationMessageType.Error));
                }
            }
        }
    }
}
