/*
 * Reads and writes printer selections and printer settings for the point-of-sale through a
 * PrinterRepository on the local data file. The two save methods choose between insert and update
 * by whether the object's Id is null. SaveSelection also disables a selection that has no printer
 * name before storing it.
 */
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Services;
using Brinevex.Storage.Local.Data;

namespace Brinevex.Storage.Local.Services
{
    public class PrinterProviderService : LocalService, IPrinterProviderService
    {
        static PrinterRepository repo;

        public PrinterProviderService()           
        {
            repo = InitializeRepository<PrinterRepository>();
        }

        public PrinterProviderService(string dataFile) : base(dataFile)
        {
            repo = InitializeRepository<PrinterRepository>();
        }

        public PosPrinterSelection GetPrinterSelection(string key)
        {
            return repo.GetPrinterSelection(key);
        }

        public PosPrinterSettings GetPosPrinter(string printerName)
        {
            return repo.GetPrinterSettings(printerName);
        }

        public PosPrinterSettings GetPosPrinter(PosPrinterSelection selection)
        {
            return repo.GetPrinterSettings(selection.Id);
        }

        public void Save(PosPrinterSelection selection, PosPrinterSettings printer)
        {
            // A null Id marks a printer not yet stored. Otherwise the existing record is updated.
            if(printer.Id == null)
            {
                repo.Insert(selection, printer);
            }
            else
            {
                repo.Update(selection, printer);
            }
        }

        public void SaveSelection(PosPrinterSelection selection)
        {
            // An enabled selection without a printer name is stored as disabled, so no enabled
            // selection is saved pointing at no printer.
            if(selection.IsEnabled && string.IsNullOrEmpty(selection.PrinterName))
            {
                selection.IsEnabled = false;
            }

            if (selection.Id == null)
            {
                repo.InsertSelection(selection);
            }
            else
            {
                repo.UpdateSelection(selection);
            }
        }

        public void DeleteSelection(object id)
        {
            repo.DeleteStation(id);
        }
    }
}
