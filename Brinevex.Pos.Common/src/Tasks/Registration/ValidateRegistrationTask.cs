/*
 * Validates the local license against installed licensed products and routes the workflow by the
 * outcome. With nothing to validate it takes DefaultTransition. A readable or missing license
 * rebuilds the unlicensed list, then goes to "Store" if the user is signed in, to Alternate if
 * not, or to DefaultTransition when the list is empty. An invalid license on the first pass
 * triggers one download and a retry. Later passes and other failures take Alternate. isFirstPass
 * and isLicenseDownloaded live on the task instance, so notifications appear only from the second
 * execution on.
 */
using Brinevex.Pos.Common.Helpers;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common.Events;
using Brinevex.Realm;
using Brinevex.Realm.Client;
using Brinevex.Realm.Models;
using Brinevex.Workflow;
using System;
using System.Linq;
using Brinevex.Common.Logging;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Common.Text;
using Brinevex.Pos.Facade.Services;

namespace Brinevex.Pos.Common.Tasks.Registration
{
    public class ValidateRegistrationTask : RegistrationTaskBase
    {
        private static ILogger logger = LoggerFactory.GetLogger<ValidateRegistrationTask>();

        private bool isFirstPass = true;
        private bool isLicenseDownloaded;

        /// <summary>
        /// Required products are always validated, and so is any product while skipping is off. An
        /// optional product with skipping on is validated only if it was not itself skipped.
        /// </summary>
        private bool ShouldValidateLicenseFor(Product product)
        {
            // Validate only if no optional modules have been skipped
            if (!product.IsRequired && SkipOptionalModules)
            {
                return !LicenseHelper.IsOptionalProductSkipped(product.Id.Value);
            }

            return true;
        }

        public override void Execute()
        {
            // If no license exists or no licensed modules installed, just continue worflow
            if (LicenseHelper.GetInstalledLicensedProducts().Any(x => ShouldValidateLicenseFor(x)))
            {
                TryToValidateLicenseAndContinue();
            }
            else
            {
                this.ChooseTransition(TransitionType.DefaultTransition);
            }
        }

        private void TryToValidateLicenseAndContinue()
        {
            try
            {
                // A missing license is handled like a successful load, so the products without a
                // license are routed to activation.
                LicenseManager.Load();

                LoadUnlicensedProductsAndContinue();
            }
            catch (MissingLicenseException ex)
            {
                logger.Error(ex.Message);

                LoadUnlicensedProductsAndContinue();
            }
            catch (InvalidLicenseException ex)
            {
                logger.Error(ex.Message);

                // The first pass stays silent and may instead try a download.
                if (!isFirstPass)
                {
                    EventAggregator.Instance.GetEvent<NotificationEvent>().Publish(new Brinevex.Pos.Core.Models.Notification(TranslationService.GetTranslation("Account.License.InvalidLicense"), Core.NotificationMessageType.Danger));
                }
                else
                {
                    // Try download license in case license becomes invalid (corruption, incompatible license, etc.)
                    if (!isLicenseDownloaded)
                    {
                        // This is set before downloading, so a license that is still invalid after
                        // download is not fetched again. The recursive call then falls through to
                        // Alternate.
                        isLicenseDownloaded = true;

                        logger.Info("Existing license seems to be incompatible or corrupted. Attempting to download new license...");

                        if (TryDownloadLicense())
                        {
                            logger.Info("License downloaded.");

                            TryToValidateLicenseAndContinue();
                            // The return stops this catch from choosing Alternate after the retry
                            // has already transitioned.
                            return;
                        }
                    }
                }

                // Try load activated protucts
                UnlicensedProducts = LicenseHelper.GetInstalledLicensedProducts().ToList();

                // Every installed licensed product was put in the unlicensed list above, so
                // activation covers all of them.
                this.ChooseTransition(TransitionType.Alternate);
            }
            catch (Exception ex)
            {
                logger.Error(ex.Message);

                // Unlike the other paths, required modules are included here.
                LoadUnlicensedProducts(true);

                if (!isFirstPass)
                {
                    // For example, unlicensed products A and B give the translated text, a
                    // newline, then "A,B".
                    EventAggregator.Instance.GetEvent<NotificationEvent>().Publish(new Brinevex.Pos.Core.Models.Notification($"{TranslationService.GetTranslation("Account.License.InvalidLicense")}\n{string.Join(",", UnlicensedProducts.Select(x => x.Name))}", Core.NotificationMessageType.Danger));
                }

                this.ChooseTransition(TransitionType.Alternate);
            }
            finally
            {
                // Runs after every branch, including after a recursive retry returns.
                isFirstPass = false;
            }
        }

        /// <summary>
        /// Downloads only when a license already exists, since its StoreId is used, and a user is
        /// signed in. Any exception is logged and reported as false.
        /// </summary>
        private bool TryDownloadLicense()
        {
            try
            {
                if (LicenseManager.LicenseExists && LicenseHelper.IsUserSignedIn)
                {
                    var license = BrinevexContainer.Resolve<IApiService>().GetLicense(LicenseManager.License.Data.StoreId)?.License;

                    if (license != null)
                    {
                        LicenseManager.Save(license);

                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }

            return false;
        }

        /// <summary>
        /// When products are unlicensed, a signed-in user goes to the "Store" transition and anyone
        /// else takes Alternate.
        /// </summary>
        private void LoadUnlicensedProductsAndContinue()
        {
            // This is just a retrieval if existing license, no need to include required modules
            LoadUnlicensedProducts(false);

            if (UnlicensedProducts.Any())
            {
                if (LicenseHelper.IsUserSignedIn)
                {
                    this.ChooseTransition("Store");
                }
                else
                {
                    this.ChooseTransition(TransitionType.Alternate);
                }
            }
            else
            {
                this.ChooseTransition(TransitionType.DefaultTransition);
            }
        }
    }
}
