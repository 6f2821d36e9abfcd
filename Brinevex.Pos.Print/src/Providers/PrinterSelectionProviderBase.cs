/*
 * Base for printer selection providers: subclasses supply the key and translated labels, and
 * Initialize builds Configuration from them. It then loads the selection stored under that key
 * from IPrinterProviderService. When no selection is stored, a new empty one carrying the key is
 * created; when the service resolves to null, Selection is left unset. Configuration stays null
 * until Initialize runs.
 */
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Services;
using System.Collections.Generic;

namespace Brinevex.Pos.Print.Providers
{
    public abstract class PrinterSelectionProviderBase : IPrinterSelectionProvider, IVisualPlugin
    {
        public abstract string DisplayName { get; }
        public abstract string OperationName { get; }
        public abstract string Key { get; }

        private IEnumerable<PosPrinterType> _supportedPrinterTypes;

        /// <summary>
        /// Defaults to EscPos, POS58 and POS80, created on first read and reused by the instance;
        /// subclasses override it to change the list.
        /// </summary>
        protected virtual IEnumerable<PosPrinterType> SupportedPrinterTypes
        {
            get
            {
                if (_supportedPrinterTypes == null)
                {
                    _supportedPrinterTypes = new[] { PosPrinterType.EscPos, PosPrinterType.POS58, PosPrinterType.POS80 };
                }

                return _supportedPrinterTypes;
            }
        }

        public virtual int DisplayIndex { get; }

        public PosPrinterSelectionConfiguration Configuration { get; set; }

        public virtual void Initialize()
        {
            Configuration = new PosPrinterSelectionConfiguration
            {
                SupportedPrinterTypes = this.SupportedPrinterTypes,
                Key = Key,
                DisplayName = DisplayName
            };

            var printerProviderService = BrinevexContainer.Resolve<IPrinterProviderService>();

            if(printerProviderService != null)
            {
                Configuration.Selection = printerProviderService.GetPrinterSelection(Configuration.Key);

                if (Configuration.Selection == null)
                {
                    Configuration.Selection = new PosPrinterSelection
                    {
                        Key = Configuration.Key
                    };
                }
            }
        }
    }
}
