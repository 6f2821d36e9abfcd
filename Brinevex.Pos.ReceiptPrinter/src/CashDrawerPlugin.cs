/*
 * Puts a cash drawer button in the button bar and binds Ctrl+D on the main window to the same
 * command. The command is static, so only the first instance creates it and adds the key binding.
 * Every later Initialize runs that shared command, which can execute only while a user is in the
 * session and carries the CashDrawer.Open security key.
 */
using System.Windows;
using System.Windows.Input;
using Brinevex.Common.Text;
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Common;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Key = System.Windows.Input.Key;

namespace Brinevex.Pos.ReceiptPrinter
{
  [Plugin]
  [Region("ButtonBar")]
  public class CashDrawerPlugin : CashDrawerPluginBase, IPresentationPlugin
  {
    private static RelayCommand InitializeCommand;

    public CashDrawerPlugin()
    {
      if (InitializeCommand == null)
      {
        // The lambdas capture this first instance, so the shared command always opens the drawer
        // through it.
        InitializeCommand = new RelayCommand((x) => { OpenCashDrawer(); return; }, (x) => { return IsUserLoggedIn(); },
          new AuthorizationPayload(SecurityKey) {Title = TranslationService.GetTranslation("ReceiptPrinter.CashDrawer.OpenCashDrawer.AuthorizationRequired")});

        Application.Current.MainWindow.InputBindings.Add(new KeyBinding(InitializeCommand, Key.D, ModifierKeys.Control));
      }
    }
    private bool IsUserLoggedIn()
    {
      return Session.Get<User>() != null;
    }

    public bool IsVisible
    {
      // Read from the configuration on each access, so a saved visibility change applies without
      // rebuilding the plugin.
      get { return Configuration<Config>.Instance.ShowCashDrawerButton; }
    }

    public string SecurityKey => "CashDrawer.Open";

    public void Initialize()
    {
      InitializeCommand.Execute(null);
    }
  }
}
