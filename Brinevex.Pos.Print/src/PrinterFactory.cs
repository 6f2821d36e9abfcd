/*
 * Finds and caches the printer configured for an operation name. Get asks the provider service for
 * the operation's selection, lets extensions supply a printer through PosPrinterLookupEvent, and
 * otherwise builds a GenericTextPrinter with the stored or default settings. Printers are cached
 * per operation in a static dictionary until ClearCache, so later changes to the selection are not
 * seen before then.
 */
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Services;
using System.Collections.Generic;

namespace Brinevex.Pos.Print
{
    public class PrinterFactory
    {
        /// <summary>
        /// Only found printers are stored; an operation with no printer returns null and is looked
        /// up again on every call.
        /// </summary>
        private static Dictionary<string, IPrinter> printerDictionary = new Dictionary<string, IPrinter>();

        private static IPrinterProviderService _printerProviderService;

        /// <summary>
        /// Resolved lazily; a null result is not stored, so resolution is tried again on the next
        /// access.
        /// </summary>
        private static IPrinterProviderService ProviderService
        {
            get
            {
                if (_printerProviderService == null)
                {
                    _printerProviderService = BrinevexContainer.Resolve<IPrinterProviderService>();
                }

                return _printerProviderService;
            }
        }

        /// <summary>
        /// Empties the cache so the next Get for each operation rebuilds its printer from current
        /// settings.
        /// </summary>
        internal static void ClearCache()
        {
            printerDictionary.Clear();
        }

        public static IPrinter Get(string operation)
        {
            if (printerDictionary.ContainsKey(operation))
            {
                return printerDictionary[operation];
            }

            PosPrinterSelection posPrinterSelection = null;

            if (ProviderService != null)
            {
                // Obtain configured POS printer for given operation
                posPrinterSelection = ProviderService.GetPrinterSelection(operation);
            }

            // A printer is built only for a selection that exists, is enabled and names a printer.
            if (posPrinterSelection != null && posPrinterSelection.IsEnabled && !string.IsNullOrEmpty(posPrinterSelection.PrinterName))
            {
                // Get printer from extensions first
                PosPrinterLookupEventArgs args = new PosPrinterLookupEventArgs(posPrinterSelection.PrinterName);
                // Subscribers may supply their own printer for the name by setting IsHandled and
                // Printer on the arguments.
                EventAggregator.Instance.GetEvent<PosPrinterLookupEvent>().Publish(args);

                PosPrinterSettings settings = null;

                // Retrieve printer settings for stored printer
                if (ProviderService != null)
                {
                    settings = ProviderService.GetPosPrinter(posPrinterSelection);
                }

                if (args.IsHandled && args.Printer != null)
                {
                    // An extension printer always gets settings: the stored ones, or the defaults
                    // when none are stored.
                    if (settings != null)
                    {
                        args.Printer.Settings = settings;
                    }
                    else
                    {
                        args.Printer.Settings = PosPrinterSettings.Default;
                    }

                    printerDictionary.Add(operation, args.Printer);

                    return args.Printer;
                }

                // Use generic POS printer
                if (ProviderService != null)
                {
                    // Without stored settings the defaults are used, carrying the printer name
                    // from the selection.
                    if (settings == null)
                    {
                        settings = PosPrinterSettings.Default;
                        settings.PrinterName = posPrinterSelection.PrinterName;
                    }

                    var printer = new GenericTextPrinter(settings);

                    printerDictionary.Add(operation, printer);

                    return printer;
                }
            }

            return null;
        }
    }
}
