using Brinevex.Common.Text;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using System.Collections.Generic;

namespace Brinevex.Pos.Users
{
    /// <summary>
    /// The key of the users screen; it matches the AccessKey attribute on the Default view.
    /// </summary>
    public class UsersSecurityKeyProvider : ISecurityKeyProvider
    {
        public IEnumerable<SecurityKey> Keys => new[] { new OrderedSecurityKey("Management.Users", 800) { DisplayName = TranslationService.GetTranslation("Management.Users"), SecurityGroup = TranslationService.GetTranslation("Management") } };

        public void Initialize()
        {
        }
    }
}
