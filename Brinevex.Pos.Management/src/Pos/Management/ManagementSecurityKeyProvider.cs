/*
 * Declares the two security keys named by the AccessKey attributes on the dashboard and company
 * views. Each has a translated display name and the translated "Management" group.
 */
using Brinevex.Common.Text;
using System.Collections.Generic;

namespace Brinevex.Pos.Management
{
    public class ManagementSecurityKeyProvider : Pos.Core.ISecurityKeyProvider
    {
        public IEnumerable<Pos.Core.Models.SecurityKey> Keys
        {
            get
            {
                // A new array is built on every read, so names follow the language at call time;
                // only the company key is an OrderedSecurityKey, given 1000.
                return new[]
                {
                    new Pos.Core.Models.SecurityKey("Management.Dashboard")
                    {
                        DisplayName = TranslationService.GetTranslation("Management.Dashboard"),
                        SecurityGroup = TranslationService.GetTranslation("Management")
                    },
                    new Pos.Core.Models.OrderedSecurityKey("Management.Company", 1000)
                    {
                        DisplayName = TranslationService.GetTranslation("Management.Company"),
                        SecurityGroup = TranslationService.GetTranslation("Management")
                    },
                };
            }
        }

        public void Initialize()
        {
            //NOP
        }
    }
}
