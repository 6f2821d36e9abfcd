/*
 * Backs the updater settings page. It edits a clone of the saved configuration and runs a manual
 * update check on a background worker. When a newer version exists, it downloads the installer to
 * the temp folder with a WebClient and checks its MD5 hash before exposing the file as UpdateFile.
 * The flags IsCheckingForUpdate, IsCheckForUpdateCompleted, IsDownloadInProgress and IsUpToDate
 * drive what the page shows, and ResetFlags returns the first three to false after a failure.
 * RunUpdate publishes an UpdateEvent with RunUpdate set, which the updater module handles by
 * shutting down and launching the file.
 */
using Brinevex.Common.Logging;
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Common;
using Brinevex.Pos.Common.Helpers;
using Brinevex.Pos.Facade.Services;
using Brinevex.Pos.ViewModels;
using Brinevex.Realm.Models;
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Reflection;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Core;

namespace Brinevex.Pos.Updater.ViewModels
{
    public class UpdaterSettingsViewModel : ViewModelBase
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Only one download client is kept; a new download detaches and cancels the previous one
        /// first.
        /// </summary>
        private WebClient webClient;
        /// <summary>
        /// An edited copy of Config.Instance, so changes stay local until Save.
        /// </summary>
        private Config config;
        private bool _isCheckForUpdateCompleted;
        private bool _isCheckingForUpdate;
        private decimal _downloadProgress;
        private bool _isDownloadInProgress;
        private bool _isUpToDate;
        private string _updateFile;

        public RelayCommand CheckForUpdates { get; set; }

        public RelayCommand RunUpdate { get; set; }

        /// <summary>
        /// Commands and the config copy are created only outside the designer, so in design mode
        /// both commands and Config are null.
        /// </summary>
        public UpdaterSettingsViewModel()
        {
            if (!IsInDesignMode)
            {
                config = Config.Instance.Clone() as Config;

                CheckForUpdates = new RelayCommand(x =>
                {
                    OnCheckForUpdates();
                });
                RunUpdate = new RelayCommand(x =>
                {
                    // Passes UpdateFile as it stands; within this class it is set only after a
                    // download whose MD5 hash matched.
                    EventAggregator.Instance.GetEvent<UpdateEvent>().Publish(new UpdateEventPayload(true, UpdateFile));
                });
            }
        }

        public Config Config
        {
            get
            {
                return config;
            }
        }

        public bool IsCheckingForUpdate
        {
            get
            {
                return _isCheckingForUpdate;
            }
            set
            {
                _isCheckingForUpdate = value;

                OnPropertyChanged(nameof(IsCheckingForUpdate));
                OnPropertyChanged(nameof(IsCheckForUpdateVisible));
            }
        }

        /// <summary>
        /// True only while idle: not checking, not finished and not downloading. The setters of
        /// IsCheckingForUpdate and IsCheckForUpdateCompleted raise the change notice for it.
        /// </summary>
        public bool IsCheckForUpdateVisible
        {
            get
            {
                return !IsCheckingForUpdate && !IsCheckForUpdateCompleted && !IsDownloadInProgress;
            }
        }

        public bool IsCheckForUpdateCompleted
        {
            get
            {
                return _isCheckForUpdateCompleted;
            }
            set
            {
                _isCheckForUpdateCompleted = value;

                OnPropertyChanged(nameof(IsCheckForUpdateCompleted));
                OnPropertyChanged(nameof(IsCheckForUpdateVisible));
            }
        }

        public decimal DownloadProgress
        {
            get
            {
                return _downloadProgress;
            }
            set
            {
                _downloadProgress = value;

                OnPropertyChanged(nameof(DownloadProgress));
            }
        }

        public bool IsDownloadInProgress
        {
            get
            {
                return _isDownloadInProgress;
            }
            set
            {
                _isDownloadInProgress = value;

                OnPropertyChanged(nameof(IsDownloadInProgress));
            }
        }

        public Realm.Models.Update Update { get; private set; }

        public bool IsUpToDate
        {
            get
            {
                return _isUpToDate;
            }
            set
            {
                _isUpToDate = value;

                OnPropertyChanged(nameof(IsUpToDate));
            }
        }

        public string UpdateFile
        {
            get
            {
                return _updateFile;
            }
            set
            {
                _updateFile = value;

                OnPropertyChanged(nameof(UpdateFile));
            }
        }

        /// <summary>
        /// Writes the edited clone, then reloads the shared instance so that Config.Instance
        /// reflects the saved values.
        /// </summary>
        public void Save()
        {
            config.Save();

            Config.Instance.Reload();
        }

        /// <summary>
        /// Unlike the module's timed check-in, this manual check ignores AutoUpdate and
        /// SkipVersion. DoWork catches every exception and returns it as the result, so
        /// RunWorkerCompleted can always read e.Result. A newer version comes back as an Update,
        /// while an equal, older or absent one only sets IsUpToDate.
        /// </summary>
        private void OnCheckForUpdates()
        {
            IsCheckingForUpdate = true;

            using (var worker = new BackgroundWorker())
            {
                worker.DoWork += (sender, e) =>
                {
                    try
                    {
                        Realm.Models.Update update = BrinevexContainer.Resolve<IApiService>().CheckIn();

                        // Set before the version comparison, so the page reports completion even
                        // when the result is up to date.
                        IsCheckForUpdateCompleted = true;

                        if (update != null)
                        {
                            // Server version is greater then our version
                            var remote = new Version(update.Version);
                            var local = Assembly.GetEntryAssembly().GetName().Version;

                            if (remote.CompareTo(local) == 1)
                            {
                                e.Result = update;
                            }
                            else
                            {
                                IsUpToDate = true;
                            }
                        }
                        else
                        {
                            IsUpToDate = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Warning(ex.Message);

                        e.Result = ex;

                        ResetFlags();
                    }
                    finally
                    {
                        IsCheckingForUpdate = false;
                    }
                };
                // Starts the download for an Update result, shows a translated no-connection
                // message when name resolution failed, or shows any other exception's message. A
                // null result means up to date and needs nothing more.
                worker.RunWorkerCompleted += (sender, e) =>
                {
                    if (e.Result != null)
                    {
                        if (e.Result is Realm.Models.Update)
                        {
                            DownloadUpdate((Realm.Models.Update)e.Result);
                        }
                        else if (e.Result is Exception)
                        {
                            if(e.Result is WebException && ((WebException)e.Result).Status == WebExceptionStatus.NameResolutionFailure)
                            {
                                ShowNotification(TranslationService.GetTranslation("Settings.About.Update.Check.Error.NoConnection"),
                                    Core.NotificationMessageType.Error);
                            }
                            else
                            {
                                ShowNotification(((Exception)e.Result).Message, Core.NotificationMessageType.Error);
                            }
                        }
                    }
                };
                worker.RunWorkerAsync();
            }
        }

        private void ResetFlags()
        {
            IsDownloadInProgress = false;
            IsCheckingForUpdate = false;
            IsCheckForUpdateCompleted = false;
        }

        private void DownloadUpdate(Realm.Models.Update update)
        {
            DownloadProgress = 0;
            IsDownloadInProgress = true;

            Update = update;

            try
            {
                // Detaches the handlers before cancelling, so the old download's completion cannot
                // touch this view model's state.
                CloseWebClient(webClient);

                webClient = new WebClient();

                webClient.DownloadFileCompleted += OnDownloadFileCompleted;
                webClient.DownloadProgressChanged += OnDownloadProgressChanged;

                var fileName = Path.Combine(Path.GetTempPath(), "Brinevex.Update." + update.Version + ".exe");

                webClient.DownloadFileAsync(new Uri(update.Url), fileName, fileName);
            }
            catch(Exception ex)
            {
                logger.Warning(ex.Message);

                ResetFlags();
            }
        }

        private void OnDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // ProgressPercentage runs from 0 to 100.
            DownloadProgress = e.ProgressPercentage;
        }

        private void CloseWebClient(WebClient client)
        {
            if (client != null)
            {
                client.DownloadFileCompleted -= OnDownloadFileCompleted;
                client.DownloadProgressChanged -= OnDownloadProgressChanged;

                if (client.IsBusy)
                {
                    client.CancelAsync();
                }
            }
        }

        /// <summary>
        /// Detaches its handlers first. On error, it reports the message on the dispatcher and
        /// resets the flags. Otherwise it marks the check complete and hashes the saved file: only
        /// a hash equal to Update.MD5Hash publishes the path as UpdateFile, and any other hash
        /// shows an invalid-file message and resets the flags. The client is disposed at the end in
        /// every case.
        /// </summary>
        private void OnDownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            ((WebClient)sender).DownloadFileCompleted -= OnDownloadFileCompleted;
            ((WebClient)sender).DownloadProgressChanged -= OnDownloadProgressChanged;

            if (e.Error != null)
            {
                logger.Warning(e.Error.Message);

                Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    ShowNotification(e.Error.Message, Core.NotificationMessageType.Error);
                }));

                ResetFlags();
            }
            else
            {
                IsCheckForUpdateCompleted = true;
                IsDownloadInProgress = false;

                if (File.Exists(e.UserState.ToString()))
                {
                    // Check MD5 hash
                    var md5 = SystemHelper.GetMD5HashFor(e.UserState.ToString());

                    if (md5.Equals(Update.MD5Hash))
                    {
                        UpdateFile = e.UserState.ToString();
                    }
                    else
                    {
                        Dispatcher.BeginInvoke(new System.Action(() =>
                        {
                            ShowNotification(TranslationService.GetTranslation("Settings.About.Update.Check.Error.InvalidFile"),
                                Core.NotificationMessageType.Error);
                        }));

                        ResetFlags();
                    }
                }
            }

            ((WebClient)sender).Dispose();
        }

        /// <summary>
        /// Cancels a running download and disposes the client when the view model is disposed.
        /// </summary>
        protected override void OnDisposing()
        {
            base.OnDisposing();

            if (webClient != null)
            {
                CloseWebClient(webClient);
                webClient.Dispose();
            }
        }
    }
}
