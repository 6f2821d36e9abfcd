using Brinevex.Common.Text;
using Brinevex.Pos.Core.Models;
using System.Collections.Generic;
using System.Linq;

namespace Brinevex.Pos.Core
{
    /// <summary>
    /// The program's own security keys (Constants.SECURITY_KEY_*, and the management screen's);
    /// the modules add theirs through ISecurityKeyProvider plugins.
    /// </summary>
    public static class SecurityKeyProvider
    {
        private static readonly string[] Sales =
        {
            Constants.SECURITY_KEY_SALES_HISTORY, Constants.SECURITY_KEY_REPRINT_RECEIPT, Constants.SECURITY_KEY_DELETE_DOCUMENT,
            Constants.SECURITY_KEY_REFUND, Constants.SECURITY_KEY_DISCOUNT, Constants.SECURITY_KEY_TAX_OVERRIDE,
            Constants.SECURITY_KEY_OPEN_ORDERS, Constants.SECURITY_KEY_OPEN_STARTING_CASH, Constants.SECURITY_KEY_FLOOR_PLANS_DESIGN,
            Constants.SECURITY_KEY_CREDIT_PAYMENTS
        };

        /// <summary>
        /// Built on every read, so the names follow the current translation.
        /// </summary>
        public static IEnumerable<SecurityKey> Keys =>
            Sales.Select((x, i) => Key(x, i, "Users.Security.Group.Sales"))
                .Concat(new[] { Key(Constants.SECURITY_KEY_SETTINGS, 0, "Settings"), Key("Management", 0, "Management") });

        private static SecurityKey Key(string name, int index, string group)
        {
            return new OrderedSecurityKey(name, index)
            {
                DisplayName = TranslationService.GetTranslation(name),
                SecurityGroup = TranslationService.GetTranslation(group)
            };
        }
    }
}
