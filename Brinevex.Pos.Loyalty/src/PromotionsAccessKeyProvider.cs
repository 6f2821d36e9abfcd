/*
 * Supplies one security key, "Management.Promotions" with order 600. Its display name and security
 * group are translated again on each read of Keys, because the getter builds a new array every
 * time. Initialize does nothing.
 */
using Brinevex.Common.Text;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using System.Collections.Generic;

namespace Brinevex.Pos.Loyalty
{
    public class PromotionsAccessKeyProvider : ISecurityKeyProvider
    {
        public IEnumerable<SecurityKey> Keys
        {
            get
            {
                return new[]
                {
                    new OrderedSecurityKey("Management.Promotions", 600) { DisplayName = TranslationService.GetTranslation("Loyalty.Promotions"), SecurityGroup = TranslationService.GetTranslation("Management") }
                };
            }
        }

        public void Initialize()
        {
        }
    }
}
