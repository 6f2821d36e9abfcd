/*
 * Supplies two security keys for this module, one for customers and one for countries. Each key
 * has a translated display name and is placed in the translated management security group.
 */
using Brinevex.Common.Text;
using Brinevex.Modularity;
using Brinevex.Pos.Core.Models;

namespace Brinevex.Pos.Management.Customers
{
    public class CustomersSecurityKeyProvider : Brinevex.Pos.Core.ISecurityKeyProvider
    {
        public System.Collections.Generic.IEnumerable<SecurityKey> Keys
        {
            get
            {
                // A new array is built on every read of Keys, so the translations are looked up
                // again each time. The second constructor argument is the only thing that differs
                // between the two keys besides the key string. "Management.Countries" is the same
                // string used in the AccessKey attribute on the Countries view.
                return new OrderedSecurityKey[]
                {
                    new OrderedSecurityKey("Management.Customers", 500)
                    {
                        DisplayName = TranslationService.GetTranslation("Management.Customers"),
                        SecurityGroup = TranslationService.GetTranslation("Management")
                    },
                    new OrderedSecurityKey("Management.Countries", 800)
                    {
                        DisplayName = TranslationService.GetTranslation("Management.Countries"),
                        SecurityGroup = TranslationService.GetTranslation("Management")
                    }
                };
            }
        }

        public void Initialize()
        {
        }
    }
}
