/*
 * Supplies the management area's security keys, a company key and a dashboard key, both grouped
 * under the translated "Management" name.
 */
using Brinevex.Common.Text;
using Brinevex.Modularity;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using System.Collections.Generic;

namespace Brinevex.Pos.Management
{
    public class ManagementSecuritKeyProvider : ISecurityKeyProvider
    {
        #region ISecurityKeyProvider Members

        public IEnumerable<SecurityKey> Keys
        {
            get
            {
                // Every read builds a new array and translates again, so the names follow the
                // translation current at call time.
                return new SecurityKey[] {
                    new OrderedSecurityKey("Management.Company", 1000)
                    {
                        // Only this key carries an order value.
                        DisplayName = TranslationService.GetTranslation("Management.Company") ,
                        SecurityGroup = TranslationService.GetTranslation("Management")
                    },
                    new SecurityKey("Management.Dashboard")
                    {
                        DisplayName = TranslationService.GetTranslation("Management.Dashboard"),
                        SecurityGroup = TranslationService.GetTranslation("Management")
                    }
                };
            }
        }

        #endregion

        #region IPlugin Members

        /// <summary>
        /// Empty; Keys needs no prior setup.
        /// </summary>
        public void Initialize()
        {
        }

        #endregion
    }
}
