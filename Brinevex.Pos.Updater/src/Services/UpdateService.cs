/*
 * Downloads an update's installer, checks its MD5 hash and announces it through the event
 * aggregator. Download reuses a file already in the download folder; otherwise it starts an
 * asynchronous WebClient download into the temp folder, passing an UpdateDownloadResult as user
 * state. The completion handler copies the temp file into the download folder, validates the copy
 * and deletes the temp file. IsDownloadInProgress is set before the download starts and cleared on
 * completion or when starting it throws.
 */
using Brinevex.Common.Helpers;
using Brinevex.Common.Logging;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Common.Helpers;
using Brinevex.Pos.Core;
using Brinevex.Pos.Facade.Services;
using Brinevex.Realm.Client;
using Brinevex.Realm.Models;
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Reflection;

namespace Brinevex.Pos.Updater.Services
{
    public class UpdateService : IUpdateService
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Pairs a file path with the update whose hash that file must match; FileName is switched
        /// from the temp path to the download-folder path after copying.
        /// </summary>
        internal class UpdateDownloadResult
        {
            internal UpdateDownloadResult(string fileName, Update update)
            {
                this.FileName = fileName;
                this.Update = update;
            }

            internal string FileName { get; set; }

            internal Update Update { get; set; }
        }

        public bool IsDownloadInProgress
        {
            get; set;
        }

        public void Download(Update update)
        {
            if (update == null)
                throw new ArgumentNullException("update");

            // The file name is the version plus ".exe", so version 2.1 gives "2.1.exe" in the
            // download folder.
            var path = Path.Combine(Configuration<Config>.Instance.GetDownloadPath(), update.Version + ".exe");

            // Check if file with same name already exists, even if hash does not match.
            if (File.Exists(path))
            {
                // The existing file is hashed like a fresh download; on a mismatch it is deleted
                // and nothing is downloaded in this call.
                ValidateDownloadFileAndNotifyUpdateAvailable(new UpdateDownloadResult(path, update));
                return;
            }

            this.IsDownloadInProgress = true;

            try
            {
                using (var webClient = new WebClient())
                {
                    var temporaryFile = Path.Combine(Path.GetTempPath(), update.Version + ".exe");

                    webClient.DownloadFileCompleted += OnDownloadFileCompleted;

                    var downloadResult = new UpdateDownloadResult(temporaryFile, update);
                    
                    logger.Debug("Starting download");
                    // The result object travels as user state so the handler knows the temp path
                    // and the expected hash.
                    webClient.DownloadFileAsync(new Uri(update.Url), temporaryFile, downloadResult);
                }
            }
            catch (Exception ex)
            {
                logger.Warning(ex.Message);
                this.IsDownloadInProgress = false;
            }
        }

        private void OnDownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            var result = e.UserState as UpdateDownloadResult;

            logger.Debug("Download completed. File name " + result.FileName);

            ((WebClient)sender).DownloadFileCompleted -= OnDownloadFileCompleted;

            // If the temp file is missing, nothing is copied or announced and only the flag is
            // cleared.
            if (File.Exists(result.FileName))
            {
                var path = Configuration<Config>.Instance.GetDownloadPath();

                Directory.CreateDirectory(path);

                var fileInfo = new FileInfo(result.FileName);
                var downloadedFile = Path.Combine(path, fileInfo.Name);

                File.Copy(fileInfo.FullName, downloadedFile);

                result.FileName = downloadedFile;

                ValidateDownloadFileAndNotifyUpdateAvailable(result);

                // The temp file is removed after validation, whether or not the hash matched.
                File.Delete(fileInfo.FullName);
            }

            this.IsDownloadInProgress = false;
        }

        private static void ValidateDownloadFileAndNotifyUpdateAvailable(UpdateDownloadResult result)
        {
            var md5 = SystemHelper.GetMD5HashFor(result.FileName);

            // A match publishes the download-folder path; a mismatch logs an error and deletes
            // that file.
            if (md5.Equals(result.Update.MD5Hash))
            {
                EventAggregator.Instance.GetEvent<UpdateEvent>().Publish(new UpdateEventPayload
                {
                    FileName = result.FileName
                });
            }
            else
            {
                logger.Error("Invalid or corrupted download file. Aborting update.");

                if (File.Exists(result.FileName))
                {
                    File.Delete(result.FileName);
                }
            }
        }
    }
}
