using Brinevex.Pos.PriceLists.Management.Views;
using Brinevex.Realm.Client;
using Brinevex.Realm.Models;

namespace Brinevex.Pos.PriceLists.Management
{
    /// <summary>
    /// The licence state of the price lists, given to the tab's decorator as the print stations'
    /// LicenseChecker gives it to theirs: enabled only while the verified licence holds the
    /// product.
    /// </summary>
    internal static class LicenseChecker
    {
        internal static void BindToDecorator(ModuleContentDecorator decorator)
        {
            decorator.IsContentEnabled = LicenseManager.TryGetProduct("price-lists", out var product) && product.LicenseType != LicenseType.None;
        }
    }
}
