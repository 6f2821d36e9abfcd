using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;
using Brinevex.Realm;
using Brinevex.Realm.Client;
using Brinevex.Realm.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Brinevex.Pos.Common.Helpers
{
    /// <summary>
    /// Licence state of the installed modules: the products come from the loaded modules'
    /// LicensedModuleAttribute, their licences from the verified licence.
    /// </summary>
    public static class LicenseHelper
    {
        /// <summary>
        /// True while the session holds the account's API authorization.
        /// </summary>
        public static bool IsUserSignedIn => Session.Contains(Constants.AUTHORIZATION_SESSION_KEY);

        public static IEnumerable<Product> GetInstalledLicensedProducts()
        {
            return BrinevexContainer.Resolve<IModuleManager>().Modules
                .Select(x => x.GetType().GetCustomAttribute<LicensedModuleAttribute>())
                .Where(x => x != null)
                .Select(x => new Product { Id = new Guid(x.Id), Name = x.Name, IsRequired = x.IsRequired });
        }

        /// <summary>
        /// Installed products without a licence; required ones only when asked for, skipped
        /// optional ones not when optional modules are skipped.
        /// </summary>
        public static IEnumerable<Product> GetProductsWithMissingLicense(bool skipOptionalModules, bool includeRequiredModules)
        {
            return GetInstalledLicensedProducts().Where(x => (includeRequiredModules || !x.IsRequired)
                && !(skipOptionalModules && !x.IsRequired && IsOptionalProductSkipped(x.Id.Value))
                && !(LicenseManager.TryGetProduct(x.Id.ToString(), out var product) && product.LicenseType != LicenseType.None));
        }

        /// <summary>
        /// An optional product is skipped when the store's licence file does not list it.
        /// </summary>
        public static bool IsOptionalProductSkipped(Guid productId)
        {
            return LicenseManager.License?.Data?.Products?.Any(x => x.Id == productId) != true;
        }
    }
}
