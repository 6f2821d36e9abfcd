/*
 * Starts the receipt printer module. It registers the fiscal printer service, sets the money and
 * currency formats from Config, clears the XReportDisabled session flag, and subscribes to
 * settings changes and user data queries. When a settings change needs no restart, the service
 * reloads its configuration and the label overrides are registered again.
 */
using Brinevex.Common.Text;
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Common.Extensions;
using Brinevex.Pos.Core;
using Brinevex.Pos.Facade.Services;
using Brinevex.Pos.ReceiptPrinter.Services;

namespace Brinevex.Pos.ReceiptPrinter
{
  [Module(Name = "Brinevex.Pos.ReceiptPrinter")]
  [ModuleDependency("Brinevex.Pos.Print")]
  [LocalizedAssemblyLocation("Modules\\Brinevex.Pos.ReceiptPrinter\\Lang")]
  public class ReceiptPrinterModule : LocalizedModule
  {
    private const string IS_USING_CURRENCY_SYMBOL_PROPERTY = "IsUsingCurrencySymbol";

    public override void Initialize()
    {
      // Registered before the settings handler subscribes, because OnSettingsChanged resolves this
      // service.
      BrinevexContainer.Register<IFiscalPrinterService>(new ReceiptPrinterService());

      EventAggregator.Instance.GetEvent<SettingsChangedEvent>().Subscribe(this.OnSettingsChanged);

      Session.Set("XReportDisabled", false);

      StringFormatExtension.MoneyFormat = "N" + Configuration<Config>.Instance.DecimalPlaces;
      StringFormatExtension.CurrencyFormat = "C" + Configuration<Config>.Instance.DecimalPlaces;

      EventAggregator.Instance.GetEvent<UserDataQueryEvent<bool>>().Subscribe(OnUserDataQuery);
    }

    private void OnUserDataQuery(UserDataQueryPayload<bool> obj)
    {
      // Payloads with any other property name are left untouched.
      if(obj.PropertyName == IS_USING_CURRENCY_SYMBOL_PROPERTY)
      {
        obj.IsHandled = true;
        obj.Data = Configuration<Config>.Instance.UseSystemFormat;
      }
    }

    private void OnSettingsChanged(SettingsChangedPayload payload)
    {
      if(payload.IsRestartRequired == false)
      {
        BrinevexContainer.Resolve<IFiscalPrinterService>().ReloadConfiguration();

        // Only non-empty labels are written, so clearing a label in settings does not remove an
        // override that is already registered.
        new TranslationProvider().Initialize();
      }
    }
  }
}
