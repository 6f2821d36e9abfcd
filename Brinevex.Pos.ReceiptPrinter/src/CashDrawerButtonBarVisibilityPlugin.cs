/*
 * Lets the button-bar settings screen show or hide the cash drawer button. Initialize loads the
 * saved flag, OnChange keeps edits in IsVisible, and Save writes IsVisible back and persists the
 * configuration.
 */
using Brinevex.Common.Text;
using Brinevex.Pos.Core;

namespace Brinevex.Pos.ReceiptPrinter
{
  public class CashDrawerButtonBarVisibilityPlugin : IButtonBarSettingsPlugin
  {
    public string DisplayName => TranslationService.GetTranslation("ReceiptPrinter.CashDrawer");

    public bool IsVisible { get; set; }

    public void Initialize()
    {
      IsVisible = Configuration<Config>.Instance.ShowCashDrawerButton;
    }

    public void OnChange(bool value)
    {
      IsVisible = value;
    }

    public void Save()
    {
      Configuration<Config>.Instance.ShowCashDrawerButton = IsVisible;
      Configuration<Config>.Instance.Save();
    }
  }
}
