/*
 * Stores and reads receipt-printer choices for the current cash register. Printer settings and
 * selections are each inserted when they have no Id yet and updated otherwise. One repository
 * instance is shared by all instances of the service.
 */
using Brinevex.Modularity.Infrastructure;
using Brinevex.Networking.Data;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Services;

namespace Brinevex.Networking.Services
{
    public class PrinterProviderService : CashRegisterAwareService, IPrinterProviderService
    {
        private static PrinterRepository PrinterRepository = new PrinterRepository();

        /// <summary>
        /// The lookup is limited to the current cash register.
        /// </summary>
        public PosPrinterSelection GetPrinterSelection(string key)
        {
            return PrinterRepository.GetPrinterSelection(key, CurrentCashRegister.Id);
        }

        public PosPrinterSettings GetPosPrinter(string printerName)
        {
            return PrinterRepository.GetPrinterSettings(printerName);
        }

        public PosPrinterSettings GetPosPrinter(PosPrinterSelection selection)
        {
            return PrinterRepository.GetPrinterSettings(selection.Id);
        }

        /// <summary>
        /// A settings object with a null Id counts as new and is inserted.
        /// </summary>
        public void Save(PosPrinterSelection selection, PosPrinterSettings printer)
        {
            if (printer.Id == null)
            {
                PrinterRepository.Insert(selection, printer);
            }
            else
            {
                PrinterRepository.Update(selection, printer);
            }
        }

        public void SaveSelection(PosPrinterSelection selection)
        {
            // A selection cannot stay enabled without a printer name, so it is switched off before
            // saving.
            if (selection.IsEnabled && string.IsNullOrEmpty(selection.PrinterName))
            {
                selection.IsEnabled = false;
            }

            if (selection.Id == null)
            {
                // New selections are tied to the current cash register. Updates keep the one they
                // already have.
                PrinterRepository.InsertSelection(selection, CurrentCashRegister.Id);
            }
            else
            {
                PrinterRepository.UpdateSelection(selection);
            }
        }

        public void DeleteSelection(object id)
        {
            PrinterRepository.DeleteSelection(id);
        }
    }
}
