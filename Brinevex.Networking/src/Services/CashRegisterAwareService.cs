using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Services;

namespace Brinevex.Networking.Services
{
    /// <summary>
    /// Base for services whose data belongs to the cash register this program runs on.
    /// </summary>
    public abstract class CashRegisterAwareService
    {
        protected ICashRegisterService CashRegisterService => BrinevexContainer.Resolve<ICashRegisterService>();

        protected CashRegister CurrentCashRegister => CashRegisterService.Current;
    }
}
