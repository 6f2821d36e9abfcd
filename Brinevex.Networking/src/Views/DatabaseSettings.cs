/*
 * Settings page that edits the database connection through its view model and lets the user back
 * up the database. The settings host reads DisplayName, DisplayIndex and the restart flags. Save
 * hands the edits to the view model and then returns true. The backup handler asks for a target
 * file and calls the application service. On success it remembers the folder and publishes
 * notifications; on failure or an exception it publishes an error.
 */
using Brinevex.Common.Logging;
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Networking.ViewModels;
using Brinevex.Pos.Common;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Exceptions;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Services;
using Brinevex.Realm.Client;
using Brinevex.Wpf.Toolkit;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace Brinevex.Networking.Views
{
	/// <summary>
	/// Interaction logic for DatabaseSettings.xaml
	/// </summary>
	public partial class DatabaseSettings : UserControl, ISettingsPlugin
	{
		private static readonly ILogger logger = LoggerFactory.GetLogger<DatabaseSettings>();

		public DatabaseSettings()
		{
			InitializeComponent();
			// A PasswordBox cannot bind, so the stored password is copied in once here; later
			// edits flow back through OnPasswordChanged.
			passwordBox.Password = viewModel.Password;
		}

		/// <summary>
		/// A PasswordBox has no bindable password: the view model takes each change.
		/// </summary>
		private void OnPasswordChanged(object sender, RoutedEventArgs e)
		{
			viewModel.Password = passwordBox.Password;
		}

		public void Initialize()
		{
		}

		public string DisplayName
		{
			get { return TranslationService.GetTranslation("Networking.Settings"); }
		}

		public int DisplayIndex
		{
			get
			{
				return 16;
			}
		}
		public bool IsRestartRequired
		{
			// A restart is requested exactly when the view model reports a changed connection.
			get { return IsDataConnectionChanged; }
		}
		public bool IsDataConnectionChanged
		{
			get { return viewModel.IsConnectionChanged; }
		}
		public bool AllowSaveAfterDataConnectionChange
		{
			get { return true; }
		}

		public void Close()
		{
		}

		public bool Save()
		{
			viewModel.Save();

			return true;
		}

		private void OnCreateBackup(object sender, RoutedEventArgs e)
		{
			var dataService = BrinevexContainer.Resolve<IApplicationService>();
			// If the container yields no application service, the click does nothing.
			if (dataService != null)
			{
				try
				{
					var saveFileDialog = new SaveFileDialog()
					{
						FileName = "brinevex-database-" + DateTime.Now.ToString("yyyy-MM-dd-hh-mm") + ".bak",
						Filter = "Database backup files (*.bak)|*.bak|All files (*.*)|*.*",
						AddExtension = true,
					};

					// The last backup folder becomes the dialog's starting folder only if it is
					// set and still exists on disk.
					if (!string.IsNullOrEmpty(Configuration<Config>.Instance.LastBackupPath) && Directory.Exists(Configuration<Config>.Instance.LastBackupPath))
					{
						saveFileDialog.InitialDirectory = Configuration<Config>.Instance.LastBackupPath;
					}
					
					// ShowDialog returns a nullable bool, and a cancelled or closed dialog counts
					// as false, so no backup runs.
					if (saveFileDialog.ShowDialog().GetValueOrDefault())
					{
						logger.Debug("Start database backup. File name \"" + saveFileDialog.FileName + "\"");

						var result = dataService.BackupDatabase(saveFileDialog.FileName);

						if (result.Success)
						{
							// Only the folder, not the file name, is remembered, and only after a
							// successful backup.
							Configuration<Config>.Instance.LastBackupPath = new FileInfo(saveFileDialog.FileName).DirectoryName;

							EventAggregator.Instance.GetEvent<NotificationEvent>().Publish(
								new Notification(
									string.Format("{0}\n{1}",
										TranslationService.GetTranslation("Settings.About.Database.Backup.Success"),
										string.Format(TranslationService.GetTranslation("Settings.About.Database.Backup.Success.Path"), result.Path)), NotificationMessageType.Success));

							// The result path is where the service says the backup was written; if
							// it differs from the chosen file, a warning follows the success
							// message.
							if (result.Path != saveFileDialog.FileName)
							{
								EventAggregator.Instance.GetEvent<NotificationEvent>().Publish(
									new Notification(
										TranslationService.GetTranslation("Settings.About.Database.Backup.Success.UnableToCopy"), NotificationMessageType.Warning));
							}
						}
						else
						{
							EventAggregator.Instance.GetEvent<NotificationEvent>().Publish(
								new Notification(
									TranslationService.GetTranslation("Settings.About.Database.Backup.Error"), NotificationMessageType.Error));
						}
					}
				}
				catch (Exception ex)
				{
					// Exceptions from the dialog or the backup are logged and shown as an error
					// notification, not rethrown.
					logger.Error(ex);

					EventAggregator.Instance.GetEvent<NotificationEvent>().Publish(
						new Notification(ex.Message, NotificationMessageType.Error));
				}
			}
		}
	}
}
