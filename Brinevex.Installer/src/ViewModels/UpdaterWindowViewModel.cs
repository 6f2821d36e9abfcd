/*
 * A view model for an updater window that downloads and installs a list of modules one after
 * another. RunDownload resets the state and starts the first download. DownloadUpdate saves each
 * file under the local application data "Updates" folder through a WebClient, whose events update
 * DownloadProgress and continue the chain. On completion the file's MD5 is checked and the
 * installer runs silently; a continuation then deletes the file and starts the next module,
 * indexed by downloadedItemsCount, until all are done. Counters and flags are shared by these
 * handlers and exposed as change-notifying properties, and failures usually set ErrorMessage and
 * clear IsBusy, which ends the chain.
 */
using Brinevex.Common.Text;
using Brinevex.Installer.Models;
using log4net;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Windows;

namespace Brinevex.Installer.ViewModels
{
    public class UpdaterWindowViewModel : INotifyPropertyChanged
    {
        #region Members

        private static readonly ILog logger = LogManager.GetLogger(typeof(UpdaterWindowViewModel));

        /// <summary>
        /// Client for the download in progress; a new one is created for each module, and
        /// CloseWebClient detaches the previous one's handlers first.
        /// </summary>
        private WebClient webClient;

        private decimal _downloadProgress = 0;
        private ApplicationModule currentModule;
        private List<ApplicationModule> _availableUpdates;
        private string _errorMessage;
        private int installProgress = 0;
        /// <summary>
        /// Number of finished downloads, counted even when a download fails; it also serves as the
        /// index of the next module to fetch and scales the overall progress.
        /// </summary>
        private int downloadedItemsCount = 0;
        private int _downloadCount = 0;
        private bool isInstallComplete = false;
        private bool _isDownloadComplete = false;
        private bool _isBusy = false;

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        public UpdaterWindowViewModel()
        {
            // The designer check reads the default value of IsInDesignModeProperty; in design mode
            // the bar is shown half full so the layout can be previewed.
            if ((bool)DesignerProperties.IsInDesignModeProperty.GetMetadata(typeof(DependencyObject)).DefaultValue)
            {
                DownloadProgress = 50;
            }
        }

        #region Public Properties

        public decimal DownloadProgress
        {
            get => _downloadProgress;
            set => SetProperty(ref _downloadProgress, value);
        }

        public ApplicationModule CurrentModule
        {
            get => currentModule;
            private set => SetProperty(ref currentModule, value);
        }

        public List<ApplicationModule> AvailableUpdates
        {
            get => _availableUpdates;
            set
            {
                // AvailableUpdatesCount and DownloadMaximum depend on the list, so their
                // notifications are raised as well, even when SetProperty found no change.
                SetProperty(ref _availableUpdates, value);
                OnPropertyChanged(nameof(AvailableUpdatesCount));
                OnPropertyChanged(nameof(DownloadMaximum));
            }
        }
        public int AvailableUpdatesCount => AvailableUpdates?.Count ?? 0;
        /// <summary>
        /// Fixed at 100, because DownloadProgress is scaled to a percentage across all modules
        /// rather than per file.
        /// </summary>
        public decimal DownloadMaximum => 100;

        public bool IsDownloadComplete
        {
            get => _isDownloadComplete;
            set => SetProperty(ref _isDownloadComplete, value);
        }

        public int DownloadCount
        {
            get => _downloadCount;
            set => SetProperty(ref _downloadCount, value);
        }
        public int InstallProgress
        {
            get => installProgress;
            set => SetProperty(ref installProgress, value);
        }
        public bool IsInstallComplete
        {
            get => isInstallComplete;
            set => SetProperty(ref isInstallComplete, value);
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set
            {
                SetProperty(ref _errorMessage, value);
                OnPropertyChanged(nameof(HasErrors));
            }
        }

        /// <summary>
        /// Recomputed on read; the ErrorMessage setter raises its change notification.
        /// </summary>
        public bool HasErrors => !string.IsNullOrEmpty(ErrorMessage);

        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }
        #endregion


        /// <summary>
        /// Setter with support for OnPropertyChanged.
        /// </summary>
        private void SetProperty<T>(ref T obj, T value, [CallerMemberName] string propertyName = null)
        {
            // When the stored value is null, it always assigns and notifies, so setting
            // ErrorMessage to null while it is already null still raises PropertyChanged;
            // otherwise Equals decides.
            if (obj == null || !obj.Equals(value))
            {
                obj = value;
                OnPropertyChanged(propertyName);
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns user's local application data directory.
        /// </summary>
        public static string GetLocalApplicationDataDirectory()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Brinevex");
        }

        private void DownloadUpdate(ApplicationModule module)
        {
            CurrentModule = module;
            IsBusy = true;

            // Counts download attempts; ResetFlags does not clear it, so it keeps growing across
            // runs.
            DownloadCount++;

            try
            {
                logger.Debug($"Closing web client before staring download of {module.Name}");

                // Detaching the old client's handlers keeps its late events from changing the
                // progress or completion state of this module.
                CloseWebClient();

                logger.Info($"Downloading {module.ModuleName} version {module.Update.Version}");

                webClient = new WebClient();

                webClient.DownloadFileCompleted += OnDownloadFileCompleted;
                webClient.DownloadProgressChanged += OnDownloadProgressChanged;

                var dirPath = Path.Combine(GetLocalApplicationDataDirectory(), "Updates");

                // Version dots become underscores, so version "2.1.0" with a URL ending in
                // "setup.exe" gives "2_1_0_setup.exe" in the Updates folder.
                var fileName = Path.Combine(dirPath, $"{module.Update.Version.Replace('.', '_')}_{Path.GetFileName(module.Update.Url)}");

                Directory.CreateDirectory(dirPath);

                // A leftover file from an earlier attempt is removed so the download and the
                // checksum apply to a fresh copy.
                if (File.Exists(fileName))
                {
                    logger.Debug($"Deleting previously dowloaded file at {fileName}");

                    File.Delete(fileName);
                }

                logger.Info($"Downloading {module.ModuleName} version {module.Update.Version} to {fileName}");

                // The file name is passed again as the user state and is read back from
                // e.UserState in OnDownloadFileCompleted.
                webClient.DownloadFileAsync(new Uri(module.Update.Url), fileName, fileName);
            }
            catch (Exception ex)
            {
                logger.Error($"Error occured while trying to download {module.ModuleName} version {module.Update.Version}", ex);

                // ResetFlags also clears ErrorMessage, so a failure at this point is recorded only
                // in the log.
                ResetFlags();
            }
        }

        private void ResetFlags()
        {
            ErrorMessage = null;
            IsDownloadComplete = false;
            IsInstallComplete = false;
            // The chained assignment sets both the install counter and the downloaded-items
            // counter to zero.
            InstallProgress = downloadedItemsCount = 0;
            DownloadProgress = 0;
            IsBusy = false;
        }

        private void OnDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // Both divisions are integer divisions: with 3 modules and the second at 60%, the
            // result is 1 * 33 + 60 / 3 = 53, and the last module can reach at most 99.
            DownloadProgress = downloadedItemsCount * (100 / AvailableUpdatesCount) + e.ProgressPercentage / AvailableUpdatesCount;
        }

        private void CloseWebClient()
        {
            if (webClient != null)
            {
                webClient.DownloadFileCompleted -= OnDownloadFileCompleted;
                webClient.DownloadProgressChanged -= OnDownloadProgressChanged;

                if (webClient.IsBusy)
                {
                    // Only a busy client is cancelled; the client is not disposed here.
                    webClient.CancelAsync();
                }
            }
        }

        private void OnDownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                logger.Info($"Downloaded {CurrentModule.ModuleName} version {CurrentModule.Update.Version}");

                ((WebClient)sender).DownloadFileCompleted -= OnDownloadFileCompleted;
                ((WebClient)sender).DownloadProgressChanged -= OnDownloadProgressChanged;

                // Increment downloaded items
                downloadedItemsCount++;

                // The counter rises before the error check, so IsDownloadComplete reflects
                // attempts; it decides whether the install continuation starts another download.
                IsDownloadComplete = downloadedItemsCount == AvailableUpdatesCount;

                if (e.Error != null)
                {
                    logger.Error(e.Error);

                    IsBusy = false;
                    ErrorMessage = e.Error.Message;

                    return;
                }

                // The user state is the target path given to DownloadFileAsync.
                var fileName = e.UserState.ToString();

                logger.Debug($"Processing update file at {fileName}");

                if (File.Exists(fileName))
                {
                    // The file is installed only if its computed MD5 equals the hash published
                    // with the update.
                    if (Pos.Common.Helpers.SystemHelper.GetMD5HashFor(fileName).Equals(CurrentModule.Update.MD5Hash))
                    {
                        try
                        {
                            // Three delegates are passed: one runs the installer and waits for it,
                            // one advances the counters and continues the chain, and one logs and
                            // reports errors.
                            Pos.Common.Helpers.SystemHelper.RunInBackground(() =>
                            {
                                var fileInfo = new FileInfo(fileName);

                                var logFile = Path.Combine(fileInfo.DirectoryName, $"{fileInfo.Name}.log");

                                logger.Info($"Staring installation of {fileInfo.Name}");

                                // The log file sits beside the installer, for example
                                // "2_1_0_setup.exe.log".
                                var process = Process.Start(fileName, $"/VERYSILENT /LOG=\"{logFile}\" /RESTARTAPPLICATIONS /Source=Brinevex.Installer");

                                process.StartInfo = new ProcessStartInfo
                                {
                                    WindowStyle = ProcessWindowStyle.Hidden,
                                    UseShellExecute = false,
                                    RedirectStandardOutput = true,
                                    CreateNoWindow = true
                                };

                                // Waiting for exit ensures the continuation deletes the file and
                                // starts the next download only after this installer has finished.
                                process.WaitForExit();

                                logger.Info($"Updated {currentModule.ModuleName} successfully. Exit code: {process.ExitCode}");
                            },
                            () =>
                            {
                                InstallProgress++;

                                // IsInstallComplete becomes true once the number of installs
                                // equals the number of modules.
                                IsInstallComplete = InstallProgress == AvailableUpdatesCount;

                                logger.Debug("Install complete. Deleting installer file.");

                                File.Delete(fileName);

                                if (!IsDownloadComplete)
                                {
                                    logger.Debug("Running next update...");

                                    // downloadedItemsCount is also the next index: after the first
                                    // of three modules it is 1, so AvailableUpdates[1] is fetched.
                                    DownloadUpdate(AvailableUpdates[downloadedItemsCount]);
                                }
                                else
                                {
                                    logger.Debug("All files downloaded and installed.");
                                    CurrentModule = null;
                                    IsBusy = false;
                                }
                            },
                            (ex) =>
                            {
                                LogErrorAndSetErrorMessage(ex);
                            });
                        }
                        catch (Exception ex)
                        {
                            LogErrorAndSetErrorMessage(ex);
                        }
                    }
                    else
                    {
                        logger.Error($"Invalid checksum {CurrentModule.Update.MD5Hash} for {CurrentModule.ModuleName} @ {currentModule.Version}.");

                        // The user sees a translated message looked up by key, while the log keeps
                        // the expected hash.
                        ErrorMessage = TranslationService.GetTranslation("Settings.About.Update.Check.Error.InvalidFile");
                        IsBusy = false;
                    }

                }
                else
                {
                    // Should not happen
                    throw new FileNotFoundException("Update file not found!", fileName);
                }
            }
            catch(Exception ex)
            {
                // This also catches the FileNotFoundException above; the finally block disposes
                // the completed client in every case.
                LogErrorAndSetErrorMessage(ex);
            }
            finally
            {
                ((WebClient)sender).Dispose();
            }
        }

        /// <summary>
        /// Shared failure path: logs the exception, shows its message and clears IsBusy, which
        /// stops further downloads.
        /// </summary>
        private void LogErrorAndSetErrorMessage(Exception ex)
        {
            logger.Error(ex);

            ErrorMessage = ex.Message;
            IsBusy = false;
        }

        /// <summary>
        /// Only the first module is started here; each later one is started from the install
        /// continuation. AvailableUpdates must be set before calling, since Any is called on it
        /// directly.
        /// </summary>
        internal void RunDownload()
        {
            ResetFlags();

            if (AvailableUpdates.Any())
            {
                DownloadUpdate(AvailableUpdates.First());
            }
            else
            {
                ErrorMessage = "No available updates.";
            }
        }

        internal void OnClose()
        {
            // Detaches the current client's handlers and cancels any download in progress, so the
            // chain stops when the window closes.
            CloseWebClient();
        }
    }
}
