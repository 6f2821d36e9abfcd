using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brinevex.Pos.Facade.Services
{
    /// <summary>
    /// Drives a fiscal printer; results come back through the events below, not through return
    /// values.
    /// </summary>
    public interface IFiscalPrinterService
    {
        /// <summary>
        /// Raised when a printer operation finishes.
        /// </summary>
        event EventHandler<FiscalPrinterStatusEventArgs> Completed;
        /// <summary>
        /// Raised when a printer operation fails, with the printer status attached.
        /// </summary>
        event EventHandler<FiscalPrinterStatusEventArgs> Error;
        /// <summary>
        /// Carries the result of ReadItemsInfo.
        /// </summary>
        event EventHandler<FiscalItemsInfoEventArgs> ItemsInfo;
        /// <summary>
        /// Reports progress of long runs such as saving or reading many items.
        /// </summary>
        event EventHandler<ProgressEventArgs> ProgressChanged;
        /// <summary>
        /// Raised for each product the printer could not program.
        /// </summary>
        event EventHandler<ProductEventArgs> ItemError;
        /// <summary>
        /// Raised for each product programmed on the printer, once per item during SaveFiscalItems.
        /// </summary>
        event EventHandler<ProductEventArgs> ItemSaved;
        /// <summary>
        /// Raised for each item returned by ReadAllItems.
        /// </summary>
        event EventHandler<ProductEventArgs> ItemRead;

        /// <summary>
        /// Print receipt for order
        /// </summary>
        /// <param name="order">Order</param>
        void PrintReceipt(Order order, IEnumerable<Payment> payments);

        /// <summary>
        /// Print a Z report
        /// </summary>
        void PrintZReport();

        /// <summary>
        /// Print a X report
        /// </summary>
        void PrintXReport();

        /// <summary>
        /// Print an Items report
        /// </summary>
        void PrintItemsReport();


        /// <summary>
        /// Print a periodic report for specified dates
        /// </summary>
        void PrintPeriodicReport(DateTime start, DateTime end);

        /// <summary>
        /// Delete all items from fiscal printer memory
        /// </summary>
        void DeleteAllItems();

        /// <summary>
        /// Delete item with specified PLU from fiscal printer memory
        /// </summary>
        void DeleteItem(int plu);

        /// <summary>
        /// Print a text
        /// </summary>
        /// <param name="text">Text</param>
        void PrintText(string text);

        /// <summary>
        /// Save fiscal items on printer
        /// </summary>
        void SaveFiscalItems(IEnumerable<Product> items);

        /// <summary>
        /// Check the status of printer
        /// </summary>
        void CheckPrinterStatus();

        /// <summary>
        /// Close opened fiscal transaction if needed
        /// </summary>
        void CloseOpenedFiscalTransaction();

        /// <summary>
        /// Set time (hours) for printer clock. This would add or subtract hours in printer clock.
        /// </summary>
        void AddHours(int hours);

        /// <summary>
        /// Read all fiscal items
        /// </summary>
        void ReadAllItems();

        /// <summary>
        /// Read fiscal items info
        /// </summary>
        void ReadItemsInfo();

        /// <summary>
        /// Display text on the top part of LCD display
        /// </summary>
        void DisplayTextTop(string text);

        /// <summary>
        /// Display text on the bottom part of LCD display
        /// </summary>
        void DisplayTextBottom(string text);

        /// <summary>
        /// When false, callers should not send fiscal commands.
        /// </summary>
        bool IsPrinterEnabled { get; }

        /// <summary>
        /// Tells whether Z, X and periodic reports go to the fiscal printer.
        /// </summary>
        bool PrintsFiscalReports { get; }
        /// <summary>
        /// Tells whether item quantities are printed on receipts.
        /// </summary>
        bool PrintItemsQuantity { get; }

        /// <summary>
        /// Selects which fiscal report kinds are in use.
        /// </summary>
        FiscalReports FiscalReports { get; set; }
        /// <summary>
        /// Re-reads printer settings so configuration changes take effect without a restart.
        /// </summary>
        void ReloadConfiguration();
    }
}
