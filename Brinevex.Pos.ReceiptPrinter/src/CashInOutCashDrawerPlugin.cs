/*
 * Adds a cash drawer action to the CashInOut region, shown only to session users authorized for
 * CashDrawer.Open.
 */
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Services;

namespace Brinevex.Pos.ReceiptPrinter
{
  [Plugin]
  [Region("CashInOut")]
  public class CashInOutCashDrawerPlugin : CashDrawerPluginBase, IPresentationPlugin
  {
    public int DisplayIndex => 0;

    public bool IsVisible => BrinevexContainer.Resolve<IUserService>().IsAuthorized(Session.Get<User>(), "CashDrawer.Open");

    public string SecurityKey => null;

    /// <summary>
    /// Opens the drawer directly, without the login check applied by the button-bar command.
    /// </summary>
    public void Initialize()
    {
      OpenCashDrawer();
    }
  }
}
