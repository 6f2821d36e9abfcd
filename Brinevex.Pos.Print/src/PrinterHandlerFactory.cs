/*
 * Looks up receipt and service printer handlers by printer type. Both maps are filled lazily from
 * the ItemsLocator on first access and then kept in static fields for the rest of the process, so
 * handlers located after that first access are not seen. Lookups for a type with no handler return
 * null instead of throwing.
 */
using Brinevex.Pos.Core.Models;
using System.Collections.Generic;
using System.Linq;
using Brinevex.Modularity.Infrastructure;

namespace Brinevex.Pos.Print
{
    public class PrinterHandlerFactory
    {
        private static Dictionary<PosPrinterType, IReceiptPrinterHandler> _receiptHandlers;
        private static Dictionary<PosPrinterType, IServicePrinterHandler> _serviceHandlers;

        private static Dictionary<PosPrinterType, IReceiptPrinterHandler> ReceiptHandlers
        {
            get
            {
                if(_receiptHandlers == null)
                {
                    _receiptHandlers = new Dictionary<PosPrinterType, IReceiptPrinterHandler>();

                    // Handlers are written in ascending Rank order through the indexer, so when
                    // several share a PrinterType the last one written wins. Ranks 1 and 5 for the
                    // same type leave the rank-5 handler; with equal ranks, the stable OrderBy
                    // keeps locator order and the later one wins.
                    BrinevexContainer.Resolve<ItemsLocator>()
                        .GetItems<IReceiptPrinterHandler>()
                        .OrderBy(x => x.Rank)
                        .ToList()
                        .ForEach(handler =>
                        {
                            _receiptHandlers[handler.PrinterType] = handler;
                        });
                }
                return _receiptHandlers;
            }
        }

        private static Dictionary<PosPrinterType, IServicePrinterHandler> ServiceHandlers
        {
            get
            {
                if (_serviceHandlers == null)
                {
                    // Unlike the receipt map, no Rank ordering is applied, and ToDictionary throws
                    // an ArgumentException if two service handlers report the same PrinterType.
                    _serviceHandlers = BrinevexContainer.Resolve<ItemsLocator>()
                        .GetItems<IServicePrinterHandler>()
                        .ToDictionary(x => x.PrinterType, x => x);
                }
                return _serviceHandlers;
            }
        }

        public static IReceiptPrinterHandler GetReceiptPrinterHandler(PosPrinterType printerType)
        {
            // Returns null for an unregistered type, so callers must check the result.
            if (!ReceiptHandlers.ContainsKey(printerType))
                return null;

            return ReceiptHandlers[printerType];
        }

        public static IServicePrinterHandler GetServicePrinterHandler(PosPrinterType printerType)
        {
            if (!ServiceHandlers.ContainsKey(printerType))
                return null;

            // Same contract as the receipt lookup: null when no service handler exists for the
            // type.
            return ServiceHandlers[printerType];
        }
    }
}
