/*
 * Base for registration tasks. It provides the API service from the container and the
 * RETRY_TIMEOUT value passed to RetryHelper.Try. It also holds the unlicensed-product list in the
 * "UNREGISTERED_PRODUCTS" context variable, so tasks sharing a context see the same list.
 */
using Brinevex.Pos.Common.Helpers;
using Brinevex.Realm.Client;
using Brinevex.Realm.Models;
using Brinevex.Pos.Facade.Services;
using Brinevex.Workflow;
using System.Collections.Generic;
using System.Linq;
using Brinevex.Modularity.Infrastructure;

namespace Brinevex.Pos.Common.Tasks.Registration
{
    public abstract class RegistrationTaskBase : Task
    {
        protected const int RETRY_TIMEOUT = 500;

        /// <summary>
        /// The service is resolved from the container on every access and is not cached.
        /// </summary>
        protected IApiService ApiService => BrinevexContainer.Resolve<IApiService>();

        protected List<Product> UnlicensedProducts
        {
            get => Context.GetVariable<List<Product>>("UNREGISTERED_PRODUCTS");
            set => Context.SetVariable("UNREGISTERED_PRODUCTS", value);
        }

        protected bool SkipOptionalModules => Context.GetVariable<bool>("SKIP_OPTIONAL_MODULES");

        /// <summary>
        /// Replaces the whole list with a fresh one from LicenseHelper, honouring the
        /// SKIP_OPTIONAL_MODULES flag.
        /// </summary>
        protected void LoadUnlicensedProducts(bool includeRequiredModules = false)
        {
            // Reset unlicensed product list so that product can be skipped if required
            UnlicensedProducts = LicenseHelper.GetProductsWithMissingLicense(SkipOptionalModules, includeRequiredModules).ToList();
        }
    }
}
