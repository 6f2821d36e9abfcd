/*
 * Receives receipt, refund and X/Z report requests and passes them to a handler that matches the
 * configured printer's type. Each print path looks up the "ReceiptPrinter" printer from
 * PrinterFactory and gets the handler from PrinterHandlerFactory. If the printer or the handler is
 * null, nothing is printed. Requests also arrive as published PrintDocumentEvent and
 * PrintRefundEvent messages, which the constructor subscribes to. Many operations end by raising
 * Completed with IsConnected true, and several fiscal-memory operations have empty bodies. Report
 * flags are read from and written to the shared Configuration<Config> instance.
 */
using Brinevex.Common.Text;
using Brinevex.Pos.Common;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Common.Helpers;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Core.Models.Reporting;
using Brinevex.Pos.Facade;
using Brinevex.Pos.Facade.Services;
using Brinevex.Pos.Print;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using FastReport;
using Report = FastReport.Report;

namespace Brinevex.Pos.ReceiptPrinter.Services
{
    public class ReceiptPrinterService : IFiscalPrinterService, IPrintInvoiceCapable
    {
        private static readonly Brinevex.Common.Logging.ILogger logger = Brinevex.Common.Logging.LoggerFactory.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #region Events

        /// <summary>
        /// Completed carries IsConnected true. Error is raised only from the X/Z report worker when
        /// its handler call throws, and carries IsConnected false.
        /// </summary>
        public event EventHandler<FiscalPrinterStatusEventArgs> Completed;
        public event EventHandler<FiscalPrinterStatusEventArgs> Error;

        public event EventHandler<ProductEventArgs> ItemError;
        public event EventHandler<ProductEventArgs> ItemRead;

        public event EventHandler<ProductEventArgs> ItemSaved;
        public event EventHandler<FiscalItemsInfoEventArgs> ItemsInfo;
        public event EventHandler<ProgressEventArgs> ProgressChanged;

        #endregion

        /// <summary>
        /// Resolved from the container on every access, not cached like the printer selection.
        /// </summary>
        private IReportingService ReportingService => BrinevexContainer.Resolve<IReportingService>();

        /// <summary>
        /// Filled lazily by PrinterSelection. ReloadConfiguration clears it so the next read
        /// fetches it again.
        /// </summary>
        private PosPrinterSelection _printerSelection;
        private PosPrinterSelection PrinterSelection
        {
            get
            {
                // If the provider service cannot be resolved, the field stays null and the lookup
                // runs again on the next read.
                if (_printerSelection == null)
                {
                    var printerProviderService = BrinevexContainer.Resolve<IPrinterProviderService>();

                    if (printerProviderService != null)
                    {
                        _printerSelection = printerProviderService.GetPrinterSelection("ReceiptPrinter");
                    }
                }

                return _printerSelection;
            }
        }

        public FiscalReports FiscalReports
        {
            get
            {
                // Every read clears XReport and sets ZReport on the shared configuration,
                // so callers never see XReport set and always see ZReport. The change is
                // made in memory only and is not saved here.
                Configuration<Config>.Instance.Reports &= ~FiscalReports.XReport;

                Configuration<Config>.Instance.Reports |= FiscalReports.ZReport;

                return Configuration<Config>.Instance.Reports;
            }
            set
            {
                if (Configuration<Config>.Instance.Reports != value)
                {
                    Configuration<Config>.Instance.Reports = value;

                    Configuration<Config>.Instance.Save();
                }
            }
        }

        public bool IsPrinterEnabled
        {
            get
            {
                // False when no selection could be obtained, whether the provider service or the
                // selection itself was missing.
                return this.PrinterSelection?.IsEnabled ?? false;
            }
        }

        public bool PrintsFiscalReports
        {
            get { return true; }
        }

        public bool ShouldValidateFiscalItems
        {
            get { return false; }
        }

        public bool PrintItemsQuantity
        {
            get
            {
                return Configuration<Config>.Instance.PrintItemsQuantity;
            }
        }

        public PosPrinterSettings GetPrinterSettings()
        {
            // Null when PrinterFactory returns no "ReceiptPrinter" printer.
            return GetPrinter()?.Settings;
        }

        /// <summary>
        /// Subscribing here means every instance handles the published receipt and refund requests
        /// for as long as it stays subscribed.
        /// </summary>
        public ReceiptPrinterService()
        {
            // Receipt
            EventAggregator.Instance.GetEvent<PrintDocumentEvent>().Subscribe(this.OnPrintReceipt);

            EventAggregator.Instance.GetEvent<PrintRefundEvent>().Subscribe(this.OnPrintRefund);

        }

        /// <summary>
        /// Sets IsHandled on the payload and then prints the payload's document exactly as it was
        /// sent.
        /// </summary>
        private void OnPrintReceipt(PrintDocumentPayload payload)
        {
            logger.Debug("Prints receipt. Print document event handled.");

            payload.IsHandled = true;

            PrintReceipt(payload.Document);
        }

        /// <summary>
        /// Reloads the document by Id from IDocumentService instead of printing the payload's
        /// object. Only the IsCopy flag is carried over from the payload, so the stored data is
        /// printed with the caller's copy marking.
        /// </summary>
        private void OnPrintRefund(PrintDocumentPayload payload)
        {
            logger.Debug("Prints refund. Print document event handled.");

            payload.IsHandled = true;

            var document = BrinevexContainer.Resolve<IDocumentService>().GetDocument(payload.Document.Id);

            document.IsCopy = payload.Document.IsCopy;

            this.PrintReceipt(document);
        }

        /// <summary>
        /// The handler's X/Z printing runs on a BackgroundWorker, so this method returns at once.
        /// Completed or Error is raised from the completion callback. With no printer, a warning is
        /// published and Completed is raised straight away.
        /// </summary>
        private void PrintXZReport(FiscalReports reportType)
        {
            var printer = GetPrinterAndNotifyIfMissing();

            if (printer != null)
            {
                using (var worker = new BackgroundWorker())
                {
                    worker.DoWork += (sender, e) =>
                    {
                        IReceiptPrinterHandler handler = PrinterHandlerFactory.GetReceiptPrinterHandler(printer.Settings.PrinterType);

                        handler?.PrintXZReport(reportType, printer);
                    };

                    worker.RunWorkerCompleted += (sender, e) =>
                    {
                        // Any exception thrown by the handler arrives here as e.Error and is
                        // reported as a disconnected status instead of Completed.
                        if (e.Error != null)
                        {
                            this.Error?.Invoke(this, new FiscalPrinterStatusEventArgs()
                            {
                                IsConnected = false
                            });

                            return;
                        }

                        this.NotifyCompleted();
                    };

                    worker.RunWorkerAsync();
                }
            }
            else
            {
                this.NotifyCompleted();
            }
        }

        /// <summary>
        /// Publishes a translated warning when no printer exists. The null is still returned, so
        /// callers must check for it.
        /// </summary>
        private IPrinter GetPrinterAndNotifyIfMissing()
        {
            var printer = GetPrinter();

            if (printer == null)
            {
                EventAggregator.Instance.GetEvent<NotificationEvent>().Publish(
                    new Notification(TranslationService.GetTranslation("ReceiptPrinter.Receipt.PrinterNotFound"), NotificationMessageType.Warning));
            }

            return printer;

        }

        /// <summary>
        /// Looked up anew on each call; nothing is cached here.
        /// </summary>
        private IPrinter GetPrinter()
        {
            return PrinterFactory.Get("ReceiptPrinter");
        }


        private void NotifyCompleted()
        {
            this.Completed?.Invoke(this, new FiscalPrinterStatusEventArgs()
            {
                IsConnected = true

            });
        }

        public void AddHours(int hours)
        {
            // Does not support this feature            
        }

        public void CheckPrinterStatus()
        {
            // Does not support this feature

            NotifyCompleted();
        }

        public void CloseOpenedFiscalTransaction()
        {
            //Does not support this feature

            NotifyCompleted();
        }

        public void DeleteAllItems()
        {
            // Does not support this feature
        }

        public void DeleteItem(int plu)
        {
            // Does not support this feature
        }

        public void DisplayTextTop(string text)
        {
            // Does not support this feature                        
        }

        public void DisplayTextBottom(string text)
        {
            // Does not support this feature
        }

        public void PrintZReport()
        {
            PrintXZReport(FiscalReports.ZReport);
        }

        /// <summary>
        /// Unlike the X/Z reports, this runs synchronously. Sold items and the next Z report number
        /// come from the reporting service. Completed is raised even when no handler matched. If
        /// there is no printer, it returns after the warning without raising Completed.
        /// </summary>
        public void PrintItemsReport()
        {
            var printer = GetPrinterAndNotifyIfMissing();

            if (printer == null)
            {
                return;
            }

            var reporting = BrinevexContainer.Resolve<IReportingService>();

            List<SoldItem> items = reporting.GetSoldItemsReport().ToList();

            var zReportNumber = reporting.GetNextZReportNumber();

            IReceiptPrinterHandler handler = PrinterHandlerFactory.GetReceiptPrinterHandler(printer.Settings.PrinterType);

            handler?.PrintItemsReport(items, zReportNumber, printer);

            this.NotifyCompleted();
        }

        public void PrintPeriodicReport(DateTime start, DateTime end)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Builds a Document from the order's summary and prints it through the Document overload.
        /// An order without items only raises Completed.
        /// </summary>
        public void PrintReceipt(Order order, IEnumerable<Payment> payments)
        {
            if (!order.HasItems)
            {
                NotifyCompleted();

                return;
            }

            var summary = order.GetSummary(false);

            // This query is deferred. It is materialized into a List when Items is assigned below,
            // after the document number has been fetched.
            var documentItems = summary.Select(
                item => new DocumentItem()
                {
                    Price = item.Price,
                    Product = item.Product,
                    Quantity = item.Quantity,
                    Discount = item.Discount,
                    Taxes = item.Product.Taxes

                });

            var document = new Document()
            {
                Date = DateTime.Today,
                User = order.User,
                Payments = payments.ToList(),
                Customer = order.Customer,
                Total = summary.Total,
                Discount = order.Discount.Clone() as Discount,
                OrderNumber = order.OrderNumber
            };

            // The number is fetched only after the other fields are set, because
            // GetNextDocumentNumber receives the document itself.
            document.Number = BrinevexContainer.Resolve<IDocumentService>().GetNextDocumentNumber(document);

            document.Items = new List<DocumentItem>(documentItems);

            PrintReceipt(document);
        }

        public void PrintXReport()
        {
            PrintXZReport(FiscalReports.XReport);
        }

        /// <summary>
        /// Sends raw text straight to the printer, with no handler involved and no Completed
        /// raised.
        /// </summary>
        public void PrintText(string text)
        {
            var printer = GetPrinterAndNotifyIfMissing();

            if (printer == null)
            {
                return;
            }

            printer.Print(text);
        }

        public void ReadAllItems()
        {
            // Does not support this feature
        }

        public void ReadItemsInfo()
        {
            // Does not support this feature
        }

        public void SaveFiscalItems(IEnumerable<Product> items)
        {
            //We don't support this feature.

            NotifyCompleted();
        }

        /// <summary>
        /// Only the cached printer selection is dropped. The next read of PrinterSelection fetches
        /// it again.
        /// </summary>
        public void ReloadConfiguration()
        {
            this._printerSelection = null;
        }

        public void PrintReceipt(Document document)
        {
            // A document whose quantities are all zero prints nothing. Returned lines with
            // negative quantities are printed. Completed still fires.
            bool hasItemsToPrint = document.Items.Any(x => x.Quantity != 0);

            if (hasItemsToPrint)
            {
                var printer = this.GetPrinter();

                if (printer != null)
                {
                    IReceiptPrinterHandler handler = PrinterHandlerFactory.GetReceiptPrinterHandler(printer.Settings.PrinterType);

                    handler?.PrintReceipt(document, printer);
                }
            }

            this.NotifyCompleted();
        }

        /// <summary>
        /// Prints a stored Z report synchronously. No event is raised, whether or not a printer was
        /// found.
        /// </summary>
        public void PrintZReport(ZReport report)
        {
            var printer = this.GetPrinter();

            if (printer != null)
            {
                IReceiptPrinterHandler handler = PrinterHandlerFactory.GetReceiptPrinterHandler(printer.Settings.PrinterType);

                handler?.PrintZReport(report, printer);
            }
        }

        /// <summary>
        /// Without a number, zReport stays null and the overload below exports the X/Z template
        /// instead of a stored report.
        /// </summary>
        public void SaveXZReport(string filePath, int? number = null)
        {
            ZReport zReport = null;

            if (number != null)
            {
                zReport = ReportingService.GetZReport(number.Value);
            }

            SaveXZReport(filePath, zReport);
        }

        public void SaveXZReport(string filePath, Core.Models.ZReport zReport = null)
        {
            // A stored Z report uses the ZReportA4 template and the ZReport type; otherwise
            // the XZReportA4 template and the XReport type are used. A right-to-left language
            // picks the localized file variant.
            var fileName = ReportFileHelper.GetLocalFileName(zReport != null ? "ZReportA4" : "XZReportA4", TranslationService.IsRightToLeft);

            // Loads the chosen template, fills it through ZReportHelper, then exports it to
            // filePath through IPrintService. The report is disposed once the export returns.
            using (var report = new Report())
            {
                report.Load(fileName);

                ZReportHelper.PrepareTemplate(report, zReport != null ? FiscalReports.ZReport : FiscalReports.XReport, zReport);

                var printService = BrinevexContainer.Resolve<IPrintService>();

                printService.Export(new PrintPayload() { Destination = filePath }, report);
            }
        }
    }
}
