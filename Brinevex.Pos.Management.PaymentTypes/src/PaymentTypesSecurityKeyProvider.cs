/*
 * Supplies one security key for the payment types screen, ordered with the value 700, with a
 * translated display name and group; the same key string appears in Default's AccessKey attribute.
 */
using System.Collections.Generic;
using Brinevex.Modularity;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Common.Text;

namespace Brinevex.Pos.Management.PaymentTypes
{
    public class PaymentTypesSecurityKeyProvider : ISecurityKeyProvider
    {
        #region ISecurityKeyProvider Members

        /// <summary>
        /// A new array with fresh translations is built on every read.
        /// </summary>
        public IEnumerable<SecurityKey> Keys => new[] { new OrderedSecurityKey("Management.PaymentTypes", 700) { DisplayName = TranslationService.GetTranslation("Management.PaymentTypes"), SecurityGroup = TranslationService.GetTranslation("Management") } };

        #endregion

        #region IPluggable members

        public void Initialize()
        {
            // Do nothing
        }

        #endregion
    }
}
