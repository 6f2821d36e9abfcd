/*
 * Supplies a single ordered security key for documents management, with order 100 and a translated
 * display name and security group. Keys builds a new array on every access, so each read calls the
 * translation service again; Initialize does nothing.
 */
using Brinevex.Common.Text;
using Brinevex.Modularity;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using System.Collections.Generic;

namespace Brinevex.Pos.Management.Documents
{
    public class DocumentsSecurityKeyProvider : ISecurityKeyProvider, IPlugin
    {
        public IEnumerable<SecurityKey> Keys
        {
            get
            {
                return new OrderedSecurityKey[]
                {
                    new OrderedSecurityKey("Management.Documents", 100)
                    {
                        DisplayName = TranslationService.GetTranslation("Management.Documents"),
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
