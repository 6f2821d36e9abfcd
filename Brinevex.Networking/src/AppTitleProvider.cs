/*
 * Builds the window title from the cash register currently selected in the resolved
 * ICashRegisterService.
 */
using Brinevex.Common;
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Common;
using Brinevex.Pos.Facade.Services;

namespace Brinevex.Networking
{
    public class AppTitleProvider : IAppTitleProvider
    {
        public void Initialize()
        {
        }

        public string Title
        {
            get
            {
                var register = BrinevexContainer.Resolve<ICashRegisterService>()?.Current;
                // A missing service, no current register or an empty name gives just Pro; a
                // register named Bar gives Pro - Bar.
                return $"Pro{(string.IsNullOrEmpty(register?.Name) ? null : $@" - {register.Name}")}";
            }
        }
    }
}
