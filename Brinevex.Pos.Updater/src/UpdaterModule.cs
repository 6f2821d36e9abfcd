/*
 * Wires the updater into the point-of-sale host. At initialization it subscribes to the
 * bootstrap-completed and update events, registers the update service and removes the installer
 * file named after the running version. Once bootstrap completes, it checks in with the API
 * service at once and then every 180 minutes on a timer. Each check-in runs on a background worker
 * that may start a download, send usage data at most every 360 minutes, and refresh the stored
 * license. An update event either shows the update dialog on the UI thread, or shuts the
 * application down and launches the installer silently; a confirmed dialog republishes the event
 * to take that second path.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Timers;
using Brinevex.Pos.Common.Events.Bootstrap;
using Brinevex.Pos.Common.Events;
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Core;
using Brinevex.Pos.Facade.Services;
using Brinevex.Realm.Client;
using Brinevex.Realm.Models;
using Brinevex.Common.Logging;
using Brinevex.Pos.Common.Helpers;
using Brinevex.Pos.Common;
using Brinevex.Pos.Common.Views;
using Brinevex.Pos.Updater.Services;

namespace Brinevex.Pos.Updater
{
    [Module(Name = "Brinevex.Pos.Updater")]
    public class UpdaterModule : IModule
    {
        /// <summary>
        /// Keys passed in the user-data query payloads, plus the invoice template name checked in
        /// SendUserData.
        /// </summary>
        private const string IS_USING_CURRENCY_SYMBOL_PROPERTY = "IsUsingCurrencySymbol";
        private const string IS_MOVING_AVERAGE_PRICE_ENABLED_PROPERTY = "IsMovingAveragePriceEnabled";
        private const string IS_STOCK_CONTROL_ENABLED_PROPERTY = "IsStockControlEnabled";
        private const string INVOICE_TEMPLATE_NAME = "Invoice";

        /// <summary>
        /// 180 minutes is 10,800,000 ms for the timer; since user data goes out at most once per
        /// 360 minutes, it is sent at most on every second check-in.
        /// </summary>
        private const int CHECK_IN_INTERVAL_MINUTES = 180;
        private const int USER_DATA_SEND_INTERVAL_MINUTES = 360;

        private static readonly ILogger logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private Timer checkInTimer;
        /// <summary>
        /// Null until the first successful send, which makes the first check-in always eligible to
        /// send data.
        /// </summary>
        private DateTime? userDataSent;

        /// <summary>
        /// Resolved on each access rather than cached, so whatever IApiService is registered at
        /// call time is used.
        /// </summary>
        private IApiService ApiService
        {
            get
            {
                return BrinevexContainer.Resolve<IApiService>();
            }
        }

        public void Initialize()
        {
            logger.Debug("Initializing updater module.");

            // Subscribe for check-in
            EventAggregator.Instance.GetEvent<BootstrapCompletedEvent>().Subscribe(OnBootstrapCompleted);
            EventAggregator.Instance.GetEvent<UpdateEvent>().Subscribe(OnRunUpdate);

            // Must be registered before the bootstrap event leads to ExecuteCheckIn, which
            // resolves IUpdateService from the container.
            BrinevexContainer.Register<IUpdateService>(new UpdateService());

            DeleteOldInstallers();
        }

        private void DeleteOldInstallers()
        {
            var version = Assembly.GetEntryAssembly().GetName().Version.ToString();

            try
            {
                var filePath = Path.Combine(Config.Instance.GetDownloadPath(), version + ".exe");
                if (File.Exists(filePath))
                {
                    logger.Debug("Deleting installed update file. File name: " + filePath);

                    File.Delete(filePath);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// Runs the first check-in at once instead of waiting a full interval, then starts a
        /// repeating timer whose Elapsed handler runs on a thread-pool thread; each tick only
        /// queues more background work.
        /// </summary>
        private void OnBootstrapCompleted(BootstrapEventPayload obj)
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug("Starting check in timer.");
            }

            ExecuteCheckIn();

            checkInTimer = new Timer(TimeSpan.FromMinutes(CHECK_IN_INTERVAL_MINUTES).TotalMilliseconds);
            checkInTimer.AutoReset = true;
            checkInTimer.Enabled = true;
            checkInTimer.Elapsed += (object sender, ElapsedEventArgs e) =>
            {
                ExecuteCheckIn();
            };

            GC.KeepAlive(checkInTimer);
        }

        /// <summary>
        /// Does nothing while the update service reports a download in progress, so a tick never
        /// starts a second download. Otherwise the three steps run in order inside one try on a
        /// background worker. If CheckIn throws, user data and the license refresh are skipped for
        /// this round and only the message is logged as a warning.
        /// </summary>
        private void ExecuteCheckIn()
        {
            var updateService = BrinevexContainer.Resolve<IUpdateService>();

            if (!updateService.IsDownloadInProgress)
            {
                using (var worker = new System.ComponentModel.BackgroundWorker())
                {
                    worker.DoWork += (sender, e) =>
                    {
                        try
                        {
                            var update = ApiService.CheckIn();
                            if (update != null && Config.Instance.AutoUpdate && update.Version != Config.Instance.SkipVersion)
                            {
                                var remote = new Version(update.Version);
                                var local = Assembly.GetEntryAssembly().GetName().Version;
                                
                                if (remote.CompareTo(local) == 1)
                                {
                                    updateService.Download(update);
                                }
                            }

                            if (ShouldSendUserData())
                            {
                                SendUserData();
                            }

                            // The license refresh needs both a stored license and a signed-in
                            // user.
                            if (LicenseManager.LicenseExists && LicenseHelper.IsUserSignedIn)
                            {
                                CheckLicense();
                            }
                        }
                        catch (Exception ex)
                        {
                            logger.Warning(ex.Message);
                        }
                    };
                    worker.RunWorkerAsync();
                }
            }
        }

        /// <summary>
        /// Returns false when the setting is off, true before the first successful send, and
        /// otherwise true once 360 minutes have passed by the local clock. userDataSent is stamped
        /// after the send finishes, so at the 360-minute tick the elapsed time can fall a little
        /// short, e.g. 359.9 minutes. In that case the data goes out at the next tick, 540 minutes
        /// in.
        /// </summary>
        private bool ShouldSendUserData()
        {
            if (!Config.Instance.SendUserData)
            {
                return false;
            }

            if (!userDataSent.HasValue)
            {
                return true;
            }

            var elapsed = DateTime.Now.Subtract(userDataSent.Value).TotalMinutes;

            return elapsed >= USER_DATA_SEND_INTERVAL_MINUTES;
        }

        /// <summary>
        /// Asks the server for a license only when the stored one carries a store id, and saves the
        /// reply only when it holds a license. LicenseChangedEvent is published after either
        /// outcome, but not when a call throws; that case is logged as an error.
        /// </summary>
        private void CheckLicense()
        {
            try
            {
                License lic = null;
                if (LicenseManager.License.Data?.StoreId != null)
                {
                    lic = ApiService.GetLicense(LicenseManager.License.Data.StoreId)?.License;
                }

                if (lic != null)
                {
                    LicenseManager.Save(lic);
                }

                EventAggregator.Instance.GetEvent<LicenseChangedEvent>().Publish(new LicenseChangedEventArgs());
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// Gathers display settings, record counters, printer settings and feature flags into one
        /// UserData object and posts it. userDataSent is set only after the post returns, so a
        /// failure at any step is logged and the next eligible check-in tries again.
        /// </summary>
        private void SendUserData()
        {
            try
            {
                logger.Debug("Preparing user data...");
                var data = new UserData()
                {
                    ScreenResolution = string.Format("{0} x {1}", SystemParameters.PrimaryScreenWidth, SystemParameters.PrimaryScreenHeight),
                    ColorScheme = ApplicationData.Instance.ColorScheme.ToString(),
                    Language = ApplicationData.Instance.Language,
                    Layout = ApplicationData.Instance.Layout.ToString(),
                    ProductSearchType = ApplicationData.Instance.ProductSearchType.ToString(),
                    DeviceId = BrinevexContainer.Resolve<IApplicationService>().GetApplicationId(),
                    IsAutoUpdateEnabled = Config.Instance.AutoUpdate,
                    IsUsingVirtualKeyboard = ApplicationData.Instance.IsVirtualKeyboardEnabled,
                    IsUsingFloorPlans = ApplicationData.Instance.IsUsingFloorPlans,
                    IsUsingRtl = ApplicationData.Instance.FlowDirection == FlowDirection.RightToLeft
                };

                logger.Debug("Reading last document id...");
                var documentService = BrinevexContainer.Resolve<IDocumentService>();
                data.LastDocumentId = documentService.GetLastDocumentId();

                logger.Debug("Reading last product id...");
                data.LastProductId = BrinevexContainer.Resolve<IProductService>().GetLastProductId();

                logger.Debug("Reading last product group id...");
                data.LastProductGroupId = BrinevexContainer.Resolve<IProductService>().GetLastProductGroupId();

                logger.Debug("Reading printer settings...");
                var printerService = BrinevexContainer.Resolve<IPrinterProviderService>();
                var printer = printerService.GetPrinterSelection("ReceiptPrinter");
                data.ReceiptPrinter = printer?.PrinterName;
                // With no receipt printer selection, the name stays null and the enabled flag
                // false. The printer type is looked up only for a non-empty name, and is sent as
                // upper-cased text.
                data.IsReceiptPrinterEnabled = printer != null && printer.IsEnabled;

                if (!string.IsNullOrEmpty(data.ReceiptPrinter))
                {
                    data.ReceiptPrinterType = printerService.GetPosPrinter(printer)?.PrinterType.ToString().ToUpper();
                }

                // Is using currency symbol (Symbol/Code)
                var eventPayload = new Common.Events.UserDataQueryPayload<bool>(IS_USING_CURRENCY_SYMBOL_PROPERTY);
                // Values held by other modules are fetched by publishing a query payload and
                // reading its Data right after Publish returns; if nothing sets it, Data keeps
                // whatever the payload started with.
                EventAggregator.Instance.GetEvent<Common.Events.UserDataQueryEvent<bool>>().Publish(eventPayload);
                data.IsUsingCurrencySymbol = eventPayload.Data;

                var eventPayloadStockControl = new Common.Events.UserDataQueryPayload<bool>(IS_STOCK_CONTROL_ENABLED_PROPERTY);
                EventAggregator.Instance.GetEvent<Common.Events.UserDataQueryEvent<bool>>().Publish(eventPayloadStockControl);
                data.IsStockControlEnabled = eventPayloadStockControl.Data;

                var eventPayloadPromotion = new Common.Events.UserDataQueryPayload<int>("LastPromotionId");
                EventAggregator.Instance.GetEvent<Common.Events.UserDataQueryEvent<int>>().Publish(eventPayloadPromotion);
                data.LastPromotionId = eventPayloadPromotion.Data;

                data.ZReportNumber = BrinevexContainer.Resolve<Facade.Services.ICashRegisterService>().GetLastZReportNumber();
                data.NumberOfInventoryCounts = documentService.GetNumberOfInventoryCounts();

                data.IsUsingPricesBeforeTax = !ApplicationData.Instance.UseTaxInclusiveSalesPrice;
                data.IsUsingDiscountsBeforeTax = ApplicationData.Instance.DiscountApplyRule == DiscountApplyRule.BeforeTax;
                data.IsUsingCustomInvoiceTemplate = ReportFileHelper.IsUsingCustomTemplate(INVOICE_TEMPLATE_NAME);

                var eventPayloadMovingAverage = new Common.Events.UserDataQueryPayload<bool>(IS_MOVING_AVERAGE_PRICE_ENABLED_PROPERTY);
                EventAggregator.Instance.GetEvent<Common.Events.UserDataQueryEvent<bool>>().Publish(eventPayloadMovingAverage);
                data.IsMovingAveragePriceEnabled = eventPayloadMovingAverage.Data;

                // Any is used as a loop that can stop early. IsUsingTaxes becomes true at the
                // first product with taxes. IsUsingTaxInclusivePrices follows each taxed product
                // until one is tax-inclusive, which ends the scan. E.g. [no taxes, taxed
                // exclusive, taxed inclusive] ends with both flags true after three items, while
                // [taxed exclusive, no taxes] gives taxes true and inclusive false.
                Facade.ProductFacade.Instance.ProductList.Any(x =>
                {
                    if (!data.IsUsingTaxes)
                    {
                        data.IsUsingTaxes = x.Taxes.Any();
                    }

                    if (x.Taxes.Any())
                    {
                        data.IsUsingTaxInclusivePrices = x.IsTaxInclusivePrice;
                        if (data.IsUsingTaxInclusivePrices)
                        {
                            return true;
                        }
                    }

                    return false;
                });

                logger.Debug("Sending user data...");
                BrinevexContainer.Resolve<IApiService>().SendUserData(data);
                logger.Debug("User data successfully sent.");

                userDataSent = DateTime.Now;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// With RunUpdate set, it requests application shutdown and starts the installer at
        /// payload.FileName with the /SILENT argument. Otherwise BeginInvoke moves the dialog onto
        /// the UI thread, whatever thread published the event. The dialog's version is the file
        /// name without extension, e.g. C:\Updates\5.2.0.0.exe gives 5.2.0.0.
        /// </summary>
        private void OnRunUpdate(UpdateEventPayload payload)
        {
            if (payload.RunUpdate)
            {
                Application.Current.Shutdown();
                Process.Start(payload.FileName, "/SILENT");
            }
            else
            {
                // A downloaded installer is offered in the update dialog; running it comes back here.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    var dialog = BrinevexContainer.Resolve<IUpdateDialog>();
                    dialog.Version = Path.GetFileNameWithoutExtension(payload.FileName);

                    // ShowDialog returns a nullable bool, and only an explicit true republishes
                    // with RunUpdate set; in UpdateDialog only the run button sets true, while
                    // skip and cancel do not.
                    if (BrinevexContainer.Resolve<IDialogService>().ShowDialog(dialog) == true)
                    {
                        EventAggregator.Instance.GetEvent<UpdateEvent>().Publish(new UpdateEventPayload(true, payload.FileName));
                    }
                }));
            }
        }
    }
}
