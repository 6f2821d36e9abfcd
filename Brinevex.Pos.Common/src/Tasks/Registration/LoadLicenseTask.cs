/*
 * Fetches the license for the store in STORE_ID on a background worker, retrying the call. If no
 * license exists it creates one, then saves the license and rebuilds the unlicensed-product list.
 * Execute returns before the work finishes, so every transition is chosen from RunWorkerCompleted.
 * Errors show a dialog and take Alternate. A newly created license, or any unlicensed product,
 * leads to ChooseTransition(). Otherwise DefaultTransition is taken.
 */
using Brinevex.Pos.Common.Helpers;
using Brinevex.Realm;
using Brinevex.Realm.Client;
using Brinevex.Realm.Models;
using Brinevex.Workflow;
using System;
using System.Linq;
using System.Net;
using Brinevex.Common.Logging;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Common.Text;

namespace Brinevex.Pos.Common.Tasks.Registration
{
    public class LoadLicenseTask : RegistrationTaskBase
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger<LoadLicenseTask>();

        public override void Execute()
        {
            var storeId = Context.GetVariable<Guid>("STORE_ID");

            using (var backgroundWorker = new System.ComponentModel.BackgroundWorker())
            {
                #region DoWork

                backgroundWorker.DoWork += (sender, e) =>
                {
                    logger.Info($"Loading license for store {storeId}");

                    // A null response or a null License property gives a null result. The
                    // completion handler treats that as "no license yet".
                    e.Result = RetryHelper.Try(() => this.ApiService.GetLicense(storeId)?.License, RETRY_TIMEOUT, exceptionCallback: IsGeneralWebException);
                };

                #endregion

                #region RunWorkerCompleted

                // An exception thrown in DoWork arrives here as e.Error instead of propagating.
                backgroundWorker.RunWorkerCompleted += (sender, e) =>
                {
                    if (e.Error != null)
                    {
                        logger.Error(e.Error);

                        string message;

                        // The raw message is shown only when the failure is an HTTP 400 with a
                        // non-empty message. Every other error, including non-web ones, uses the
                        // translated generic text with the message formatted into it.
                        if (IsGeneralWebException(e.Error) || string.IsNullOrEmpty(e.Error.Message))
                        {
                            message = string.Format(TranslationService.GetTranslation("Account.License.Load.Error.Unknown"), e.Error.Message);
                        }
                        else
                        {
                            message = e.Error.Message;
                        }

                        BrinevexContainer.Resolve<IDialogService>().ShowDialog(message, 
                            TranslationService.GetTranslation("Account.License.Load.Error"),
                            System.Windows.MessageBoxButton.OK, DialogType.Error);

                        // After an error the license is not saved and the product list is not
                        // rebuilt.
                        this.ChooseTransition(TransitionType.Alternate);
                    }
                    else
                    {
                        var license = e.Result as License;

                        bool createLicense = false;

                        if (license == null)
                        {
                            logger.Info($"No license found. Creating license for store {storeId}");

                            // Try to create license (retry 3 times with delay for concurrent dual opening attempts)
                            license = RetryHelper.Try(() => this.ApiService.CreateLicense(storeId), RETRY_TIMEOUT, 3);

                            logger.Info($"License created. New license ID {license.Data.Id}");

                            createLicense = true;
                        }

                        // The license is stored before the product check below runs.
                        LicenseManager.Save(license);

                        // Passing false rebuilds the list with includeRequiredModules off.
                        LoadUnlicensedProducts(false);

                        // For example, an existing license with an empty unlicensed list takes
                        // DefaultTransition. A license just created always goes through
                        // ChooseTransition().
                        if (createLicense || UnlicensedProducts.Any())
                        {
                            logger.Info($"License {license.Data.Id} loaded and new modules detected. Continue to module activation.");

                            this.ChooseTransition();
                        }
                        else
                        {
                            this.ChooseTransition(TransitionType.DefaultTransition);
                        }
                    }
                };

                #endregion

                backgroundWorker.RunWorkerAsync();
            }
        }



        /// <summary>
        /// Returns false only when the inner exception is a WebException with ProtocolError status
        /// whose HttpWebResponse carries 400 BadRequest. Every other case returns true, including
        /// an inner exception that is not a WebException or no inner exception at all. The status
        /// is logged whenever the inner exception is a WebException.
        /// </summary>
        private bool IsGeneralWebException(Exception ex)
        {

            if (ex.InnerException is WebException)
            {
                var status = (ex.InnerException as WebException)?.Status;

                logger.Error($"Failed with web exception status {status}");

                if (WebExceptionStatus.ProtocolError == status)
                {
                    var response = (ex.InnerException as WebException)?.Response as HttpWebResponse;

                    if (HttpStatusCode.BadRequest == response?.StatusCode)
                    {
                        return false;
                    }
                }
            }

            return true;
        }
    }
}
