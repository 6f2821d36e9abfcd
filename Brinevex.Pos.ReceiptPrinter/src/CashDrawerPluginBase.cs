/*
 * Base class shared by the cash drawer plugins, giving them one frozen icon, a translated name and
 * OpenCashDrawer. Opening looks up the printer registered under ReceiptPrinter. If that printer is
 * a GenericTextPrinter, it sends the printer's configured cash drawer command. In every other case
 * it publishes an error notification instead of throwing.
 */
using System.Windows.Media;
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Print;

namespace Brinevex.Pos.ReceiptPrinter
{
  public abstract class CashDrawerPluginBase
  {
    private static readonly Geometry _icon;

    static CashDrawerPluginBase()
    {
      _icon = Geometry.Parse("M24 22h-24v-10.014l5.477-9.986h13.069l5.454 9.986v10.014zm-1-9h-22v8h22v-8zm-16.931-10l-4.936 9h21.735l-4.915-9h-11.884zm12.931 6v1h-14v-1h14zm-1-2v1h-12v-1h12zm-1-2v1h-10v-1h10z");

      // Freezing makes the static geometry read-only, so every instance and thread can share the
      // one object.
      _icon.Freeze();
    }

    public Geometry Icon => _icon;

    public string Name => TranslationService.GetTranslation("ReceiptPrinter.CashDrawer");

    /// <summary>
    /// Opens cash drawer.
    /// </summary>
    protected void OpenCashDrawer()
    {
      var printer = PrinterFactory.Get("ReceiptPrinter");

      if (printer == null)
      {
        EventAggregator.Instance.GetEvent<NotificationEvent>().Publish(new Notification(TranslationService.GetTranslation("ReceiptPrinter.CashDrawer.Error.PrinterNotSet"), NotificationMessageType.Error));
        return;
      }

      // Branch order matters. An empty command reports CommandNotSet even when the printer is not
      // a GenericTextPrinter. Only a set command on another printer type reports PrinterNotSet,
      // which is the same text used for a missing printer.
      if (!string.IsNullOrEmpty(printer.Settings.CashDrawerCommand) && printer is GenericTextPrinter)
      {
        ((GenericTextPrinter)printer).Execute(printer.Settings.CashDrawerCommand);
      }
      else if (string.IsNullOrEmpty(printer.Settings.CashDrawerCommand))
      {
        EventAggregator.Instance.GetEvent<NotificationEvent>().Publish(new Notification(TranslationService.GetTranslation("ReceiptPrinter.CashDrawer.Error.CommandNotSet"), NotificationMessageType.Error));
      }
      else if (!(printer is GenericTextPrinter))
      {
        EventAggregator.Instance.GetEvent<NotificationEvent>().Publish(new Notification(TranslationService.GetTranslation("ReceiptPrinter.CashDrawer.Error.PrinterNotSet"), NotificationMessageType.Error));
      }
    }
  }
}
