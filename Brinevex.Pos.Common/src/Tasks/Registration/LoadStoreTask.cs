/*
 * Loads the account and its stores on a background worker, writes them to the ACCOUNT and STORES
 * context variables, then tries to pick a store automatically. If it can, the store goes into
 * STORE_ID and DefaultTransition is taken. Otherwise default(TransitionType) is chosen so the user
 * can select one. A true LOAD_STORES flag always forces that selection path. The flag is reset to
 * false after every completion, whether it succeeded or failed.
 */
using Brinevex.Pos.Common.Helpers;
using Brinevex.Realm.Client;
using Brinevex.Realm.Models;
using Brinevex.Workflow;
using System;
using System.Collections.Generic;
using System.Linq;
using Brinevex.Common.Logging;

namespace Brinevex.Pos.Common.Tasks.Registration
{
    public class LoadStoreTask : RegistrationTaskBase
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger<LoadStoreTask>();

        public override void Execute()
        {
            using (var backgroundWorker = new System.ComponentModel.BackgroundWorker())
            {
                #region DoWork

                backgroundWorker.DoWork += (sender, e) =>
                {
                    logger.Info("Loading account details");

                    // GetAccount is not retried; only GetStores is. A failure in either ends in
                    // the e.Error branch.
                    var account = this.ApiService.GetAccount();

                    Context.SetVariable("ACCOUNT", account);

                    logger.Info($"Loading stores for account {account.Id}");

                    // account.Id.Value throws when the account has no Id, which also lands in the
                    // error branch.
                    var stores = RetryHelper.Try(() => this.ApiService.GetStores(account.Id.Value), RETRY_TIMEOUT);

                    logger.Info($"Stores loaded. Number of registered stores: {stores.Count()}");

                    e.Result = stores;
                };

                #endregion

                #region RunWorkerCompleted

                backgroundWorker.RunWorkerCompleted += (sender, e) =>
                {

                    if (e.Error != null)
                    {
                        logger.Error(e.Error);

                        // On error, STORES and STORE_ID are left unchanged.
                        this.ChooseTransition(TransitionType.Alternate);
                    }
                    else
                    {
                        var stores = e.Result as IEnumerable<Store>;

                        Context.SetVariable("STORES", stores);

                        logger.Info($"Try get store id from existing license");

                        // This is null when there is no license or the license has no data.
                        Guid? storeId = LicenseManager.LicenseExists ? LicenseManager.License.Data?.StoreId : null;

                        var loadStores = Context.GetVariable<bool>("LOAD_STORES");

                        // For example, with LOAD_STORES false and the licensed store S among the
                        // results, S is chosen without asking. A licensed store that is no longer
                        // returned falls through to the single-store check.
                        if (!loadStores && storeId.HasValue && stores.Any(x => x.Id.Value.Equals(storeId.Value)))
                        {
                            SelectStoreAndContinue(storeId.Value);
                        }
                        else if (stores.Count() == 1 && !loadStores)
                        {
                            // If there is only one store no need to select any, continue with the setup
                            storeId = stores.First().Id;
                            SelectStoreAndContinue(storeId.Value);
                        }
                        else
                        {
                            logger.Info($"Cannot determine store to use. Move to select store.");

                            ChooseTransition(default(TransitionType));
                        }
                    }

                    // Runs on both branches, so a forced reload applies to one pass only.
                    Context.SetVariable("LOAD_STORES", false);
                };

                #endregion

                backgroundWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Records the chosen store in STORE_ID, which LoadLicenseTask reads next, and takes
        /// DefaultTransition.
        /// </summary>
        private void SelectStoreAndContinue(Guid id)
        {
            logger.Info($"Selected store {id}");

            Context.SetVariable("STORE_ID", id);

            this.ChooseTransition(TransitionType.DefaultTransition);
        }
    }
}
