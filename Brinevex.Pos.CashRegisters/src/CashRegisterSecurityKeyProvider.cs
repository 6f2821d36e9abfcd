using Brinevex.Common.Text;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using System.Collections.Generic;

namespace Brinevex.Pos.CashRegisters
{
    /// <summary>
    /// Default security key provider for cash register
    /// </summary>
    public class CashRegisterSecurityKeyProvider : ISecurityKeyProvider
    {
        /// <summary>
        /// Gets the keys.
        /// </summary>
        public IEnumerable<SecurityKey> Keys
        {
            get
            {
                // The key name must match the AccessKey attribute on the management screen, or no
                // right ever grants access to it; 650 orders it among the other keys.
                return new[]
                {
                    new OrderedSecurityKey("Management.CashRegisters", 650)
                    {
                        DisplayName = TranslationService.GetTranslation("CashRegisters"),
                        SecurityGroup = TranslationService.GetTranslation("Management"),
                    },
                };

            }
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public void Initialize()
        {
        }
    }
}
