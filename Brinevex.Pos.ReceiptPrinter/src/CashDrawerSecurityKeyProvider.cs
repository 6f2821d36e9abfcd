/*
 * Declares the single CashDrawer.Open permission, the key the cash drawer plugins check, under the
 * Sales security group.
 */
using System.Collections.Generic;
using Brinevex.Common.Text;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;

namespace Brinevex.Pos.ReceiptPrinter
{
  public class CashDrawerSecurityKeyProvider : ISecurityKeyProvider
  {
    private static IEnumerable<SecurityKey> _keys;

    public IEnumerable<SecurityKey> Keys
    {
      get
      {
        // Built once and cached statically, so the display names keep the language that was active
        // at first access.
        if (_keys == null)
        {
          _keys = new[]
          {
            new SecurityKey("CashDrawer.Open") { DisplayName = TranslationService.GetTranslation("ReceiptPrinter.CashDrawer.OpenCashDrawer"), SecurityGroup = TranslationService.GetTranslation("Users.Security.Group.Sales") }
          };
        }
        return _keys;
      }
    }

    public void Initialize()
    {
    }
  }
}
