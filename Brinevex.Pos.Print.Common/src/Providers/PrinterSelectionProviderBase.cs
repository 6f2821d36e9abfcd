/*
 * Base for printer selection plugins. A subclass supplies the Key under which its printer choice
 * is stored, plus translated names. Initialize loads the saved PosPrinterSelection for that Key
 * from the printer provider service, or creates an empty one carrying the Key. It then wraps the
 * key, display name, supported printer types and selection in a PosPrinterSelectionConfiguration.
 */
using System.Collections.Generic;
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Services;

namespace Brinevex.Pos.Print.Common.Providers
{
    public abstract class PrinterSelectionProviderBase : IPrinterSelectionProvider, IVisualPlugin
    {
        public abstract string Key { get; }

        public abstract string DisplayName { get; }

        public abstract string OperationName { get; }

        public PosPrinterSelection Selection
        {
            get;
            set;
        }

        public virtual int DisplayIndex
        {
            get
            {
                // Default ordering value, which subclasses may override.
                return 100;
            }
        }

        public PosPrinterSelectionConfiguration Configuration { get; set; }

        public virtual IEnumerable<PosPrinterType> SupportedPrinterTypes
        {
            get
            {
                // EscPos, POS58 and POS80, the types the service printer handlers report. A new
                // array is returned on each read.
                return new[] { PosPrinterType.EscPos, PosPrinterType.POS58, PosPrinterType.POS80 };
            }
        }

        public virtual void Initialize()
        {
            var printerProvider = BrinevexContainer.Resolve<IPrinterProviderService>();
            // If the service resolves to null, Selection keeps whatever it held before, and the
            // configuration is still built.
            if (printerProvider != null)
            {
                Selection = printerProvider.GetPrinterSelection(Key);

                if (Selection == null)
                {
                    // Create empty selection.
                    Selection = new PosPrinterSelection
                    {
                        Key = Key
                    };
                }
            }

            // Configuration takes the current Selection, so it has to be built after the lookup
            // above.
            Configuration = new PosPrinterSelectionConfiguration { Key = Key, DisplayName = DisplayName, SupportedPrinterTypes = SupportedPrinterTypes, Selection = Selection };
        }
    }
}
