/*
 * Sends business-day report emails, with an X report and exported report files attached, and
 * records in application properties the sales-document counter last reported. StartReportJob takes
 * a lock, then runs the checks, the send and the property writes on a BackgroundWorker. The worker
 * raises busy and notification events back through the event aggregator. SendReportEmail builds
 * the attachments in the temp folder, fills placeholders in the subject and body, sends through
 * the resolved email service and then deletes the files. SendDailyEmail calls the same send path
 * directly, without the worker or any checks.
 */
using Brinevex.Common.Helpers;
using Brinevex.Common.Logging;
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Common.Helpers;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Core.Models.Email;
using Brinevex.Pos.Core.Models.Reporting;
using Brinevex.Pos.Email.Reporting;
using Brinevex.Pos.Facade;
using Brinevex.Pos.Facade.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;

/// <summary>
/// Sends business day reports by email.
/// </summary>
internal class TestMailSender : IDisposable
{
    #region Fields
    private static readonly ILogger logger = LoggerFactory.GetLogger<TestMailSender>();

    /// <summary>
    /// Property key under which the last reported sales-document counter is stored as a decimal
    /// string; the constructor reads it back.
    /// </summary>
    internal const string TimeKey = "Email.Reporting.Time";
    /// <summary>
    /// Property key for the timestamp of the last job run that passed the configuration and time
    /// checks, written whether or not an email went out.
    /// </summary>
    internal const string DocumentKey = "Email.Reporting.Document";
    internal const string TimestampFormat = "yyyy-MM-dd HH:mm:ss";

    /// <summary>
    /// Last sales-document counter that was reported, used to skip sending when no new documents
    /// exist since then.
    /// </summary>
    private int counter = 0;
    private readonly object syncLock = new object();
    #endregion

    #region Ctor
    /// <summary>
    /// Creates new instance of <see cref="TestMailSender"/>.
    /// </summary>
    public TestMailSender()
    {
        // Loads the stored counter off the calling thread; until it finishes the counter stays 0.
        // A missing property or missing value yields "0", but non-numeric text makes int.Parse
        // throw inside the background task.
        SystemHelper.RunInBackground(() =>
        {
            this.BusinessDayCounter = int.Parse(ApplicationService.GetProperty(TimeKey, "0")?.Value ?? "0");
        });
    }
    #endregion

    #region Properties
    /// <summary>
    /// Resolved from the container on every access instead of being cached.
    /// </summary>
    private IEmailService EmailService
    {
        get
        {
            return BrinevexContainer.Resolve<IEmailService>();
        }
    }

    private IApplicationService ApplicationService
    {
        get
        {
            return BrinevexContainer.Resolve<IApplicationService>();
        }
    }

    private bool IsBusinessDayTime
    {
        get
        {
            // Equal start and end times mean any time of day counts. Otherwise the window is
            // inclusive and may wrap past midnight: with start 22:00 and end 06:00, 23:30 and
            // 03:00 pass but 12:00 does not.
            return Configuration<Config>.Instance.BusinessHoursStart.TimeOfDay == Configuration<Config>.Instance.BusinessHoursEnd.TimeOfDay ||
                (Configuration<Config>.Instance.BusinessHoursStart.TimeOfDay < Configuration<Config>.Instance.BusinessHoursEnd.TimeOfDay && DateTime.Now.TimeOfDay >= Configuration<Config>.Instance.BusinessHoursStart.TimeOfDay && DateTime.Now.TimeOfDay <= Configuration<Config>.Instance.BusinessHoursEnd.TimeOfDay) ||
                (Configuration<Config>.Instance.BusinessHoursStart.TimeOfDay > Configuration<Config>.Instance.BusinessHoursEnd.TimeOfDay && (DateTime.Now.TimeOfDay >= Configuration<Config>.Instance.BusinessHoursStart.TimeOfDay || DateTime.Now.TimeOfDay <= Configuration<Config>.Instance.BusinessHoursEnd.TimeOfDay));
        }
    }

    private int BusinessDayCounter
    {
        get
        {
            return counter;
        }

        set
        {
            this.counter = value;
        }
    }

    /// <summary>
    /// Gets a value indicating whether service is properly configured.
    /// </summary>
    public bool CanSend
    {
        get
        {
            // Requires both a configured email service and a recipient list that is not blank.
            return EmailService.IsConfigured && !string.IsNullOrWhiteSpace(Configuration<Config>.Instance.Recipient);
        }
    }
    #endregion

    #region Methods
    internal void SendBusinessDayReport()
    {
        // The automatic, X-report path: no fiscal day is passed, so the time window and counter
        // checks apply.
        this.StartReportJob(Session.BusinessDay);
    }

    /// <summary>
    /// A fiscalDay value selects a Z report for that day, which bypasses the time window and
    /// counter checks and shows a busy indicator. Null selects an X report.
    /// </summary>
    internal void StartReportJob(DateTime businessDay, int? fiscalDay = null)
    {
        logger.Info($"{nameof(SendBusinessDayReport)}: starting...");

        object lockObject = syncLock;
        bool lockTaken = false;

        try
        {
            // Serializes concurrent callers while the worker is set up and started; RunWorkerAsync
            // returns without waiting for DoWork.
            System.Threading.Monitor.Enter(lockObject, ref lockTaken);

            logger.Info("Sending business day reports: " + (fiscalDay?.ToString() ?? "Z") + " report type");

            using (BackgroundWorker bw = new BackgroundWorker()
            {
                WorkerReportsProgress = fiscalDay.HasValue
            })
            {
                // ReportProgress is only legal when WorkerReportsProgress is true, which is why it
                // is guarded by the same fiscalDay test used to set that flag.
                bw.DoWork += (sender, args) =>
                {
                    if (fiscalDay.HasValue)
                    {
                        (sender as BackgroundWorker).ReportProgress(0);
                    }

                    try
                    {
                        if (!EmailService.IsConfigured)
                        {
                            logger.Warning($"{nameof(SendBusinessDayReport)}: email service is not configured.");

                            // These early returns leave args.Result null, so the completed handler
                            // shows no error notification.
                            return;
                        }

                        if (!fiscalDay.HasValue && !IsBusinessDayTime)
                        {
                            logger.Info($"{nameof(SendBusinessDayReport)}: time is not in predefined time range (Start: {Configuration<Config>.Instance.BusinessHoursStart.TimeOfDay}, End: {Configuration<Config>.Instance.BusinessHoursEnd.TimeOfDay}). Will not send an email.");

                            return;
                        }

                        int counter = GetDefaultSalesDocumentCounter();

                        // Z reports and SendIfEmpty always send. Otherwise a send needs new
                        // documents: stored 120 and current 120 skips, while current 125 sends and
                        // stores 125. A counter of 0 never sends.
                        if (fiscalDay.HasValue || Configuration<Config>.Instance.SendIfEmpty || (counter > 0 && counter != this.BusinessDayCounter))
                        {
                            this.SendReportEmail(fiscalDay, businessDay);

                            this.BusinessDayCounter = counter;

                            // The counter is persisted only after SendReportEmail returns, so a
                            // failed send leaves the old value and the next run tries again.
                            ApplicationService.AddProperty(new ApplicationProperty(TimeKey, counter.ToString()));
                        }
                        else
                        {
                            logger.Info($"{nameof(SendBusinessDayReport)}: No sales documents today. Will not send a report to the specified recepients.");
                        }

                        ApplicationService.AddProperty(new ApplicationProperty(DocumentKey, DateTime.Now.ToString(TimestampFormat)));
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex);

                        // Passing the exception as the result lets the completed handler, which
                        // runs outside DoWork, show its message as an error notification.
                        args.Result = ex;
                    }
                };
                bw.ProgressChanged += (sender, args) =>
                {
                    EventAggregator.Instance.GetEvent<BusyEvent>().Publish(new BusyPayload()
                    {
                        IsBusy = true,
                        Message = TranslationService.GetTranslation("Sending email...")
                    });
                };
                bw.RunWorkerCompleted += (sender, args) =>
                {
                    // The busy state was only raised when progress reporting was on, so only then
                    // is it cleared, by publishing null.
                    if ((sender as BackgroundWorker).WorkerReportsProgress)
                    {
                        EventAggregator.Instance.GetEvent<BusyEvent>().Publish(null);
                    }

                    if (args.Result is Exception)
                    {
                        EventAggregator.Instance.GetEvent<NotificationEvent>().Publish(new Notification((args.Result as Exception).Message, NotificationMessageType.Error));
                    }
                };

                bw.RunWorkerAsync();
            }
        }
        finally
        {
            if (lockTaken)
                System.Threading.Monitor.Exit(lockObject);
        }
    }

    /// <summary>
    /// Each attachment is a temp file that is deleted after sending. Exceptions from building or
    /// sending the email propagate to the caller.
    /// </summary>
    private void SendReportEmail(int? fiscalDay, DateTime businessDay)
    {
        var attachments = new List<string>();

        // The enabled flag is chosen by report type: Z when a fiscal day is given, X otherwise.
        if (fiscalDay.HasValue ? Configuration<Config>.Instance.IsZReportEnabled : Configuration<Config>.Instance.IsXReportEnabled)
        {
            string name = $"{(fiscalDay.HasValue ? "Z" : "X")}Report_{DateTime.Now:yyyy-MM-dd-hh-mm-ss}";
            string destination = Path.Combine(Path.GetTempPath(), name + ".pdf");

            var printInvoice = BrinevexContainer.Resolve<IFiscalPrinterService>() as IPrintInvoiceCapable;
            logger.Info($"{nameof(SendBusinessDayReport)}: saving {(fiscalDay.HasValue ? "Z" : "X")} report...");

            // If the resolved printer service does not implement IPrintInvoiceCapable, nothing is
            // saved, and the File.Exists check below adds no attachment.
            printInvoice?.SaveXZReport(destination, fiscalDay);

            if (File.Exists(destination))
            {
                logger.Info($"{nameof(SendBusinessDayReport)}: report file saved to '{destination}'.");

                attachments.Add(destination);
            }
        }

        // Each configured report may produce both a PDF and an Excel attachment, or neither if
        // both export flags are off.
        foreach (string reportName in Configuration<Config>.Instance.Reports)
        {
            if (Configuration<Config>.Instance.ExportPdf)
            {
                this.Export(reportName, ExportType.Pdf, attachments, businessDay);
            }

            if (Configuration<Config>.Instance.ExportExcel)
            {
                this.Export(reportName, ExportType.Excel, attachments, businessDay);
            }
        }

        // A blank configured subject or message falls back to a built-in default.
        string subject = Configuration<Config>.Instance.Subject.TrimToNull() ?? "[Brinevex POS] Business day closed";
        string message = Configuration<Config>.Instance.Message.TrimToNull() ?? new ReportMessageBuilder().DefaultBody;

        // The business-day report is fetched only when a placeholder actually appears in the
        // subject or the message.
        if (ReportPlaceholders.Placeholders.Any(t => subject.Contains(t) || message.Contains(t)))
        {
            var businessDayReport = fiscalDay.HasValue
                ? BrinevexContainer.Resolve<IReportingService>().GetBusinessDayReport(fiscalDay.Value)
                : BrinevexContainer.Resolve<IReportingService>().GetBusinessDayReport(FiscalReports.XReport);

            subject = ReplaceFiscalTokens(subject, businessDayReport, fiscalDay.HasValue ? FiscalReports.ZReport : FiscalReports.XReport);
            message = ReplaceFiscalTokens(message, businessDayReport, fiscalDay.HasValue ? FiscalReports.ZReport : FiscalReports.XReport);
        }

        // Commas and semicolons both separate addresses. The first goes to To and the rest are
        // rejoined with commas as Cc; one recipient leaves an empty Cc string before TrimToNull.
        // First needs at least one non-empty entry.
        var recepients = Configuration<Config>.Instance.Recipient.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
        var copyRecepients = string.Join(",", recepients.Skip(1));

        logger.Info($"{nameof(SendBusinessDayReport)}: sending an email...");

        this.EmailService.Send(new EmailPayload()
        {
            Attachments = attachments,
            To = recepients.First(),
            Cc = copyRecepients.TrimToNull(),
            Body = message,
            Subject = subject
        });

        logger.Info($"{nameof(SendBusinessDayReport)}: email sent.");

        try
        {
            // A failing delete ends the loop and is logged, so any later files in the list stay on
            // disk.
            attachments.ForEach(a => File.Delete(a));
        }
        catch (Exception ex)
        {
            logger.Error($"{nameof(SendBusinessDayReport)}: error deleting file(s)", ex);
        }
    }

    /// <summary>
    /// Replacements run in sequence on the result of the previous one. Users and payments expand to
    /// one "name: amount" line each, and the total is the sum of the sales totals.
    /// </summary>
    private string ReplaceFiscalTokens(string value, BusinessDayReport businessDayReport, FiscalReports type)
    {
        string sales = string.Join(Environment.NewLine, businessDayReport.Sales.Select(s => $"{s.User}: {FormatAmount(s.Total)}"));
        string payments = string.Join(Environment.NewLine, businessDayReport.Payments.Select(p => p.PaymentType.Name + ": " + FormatAmount(p.Amount)));

        // The translation key is the enum name followed by "report".
        return value.Replace(ReportPlaceholders.ReportTypePlaceholder, TranslationService.GetTranslation($"{type}report"))
                    .Replace(ReportPlaceholders.PaymentsPlaceholder, payments)
                    .Replace(ReportPlaceholders.UsersPlaceholder, sales)
                    .Replace(ReportPlaceholders.DatePlaceholder, DateTime.Now.ToShortDateString())
                    .Replace(ReportPlaceholders.TimePlaceholder, DateTime.Now.ToShortTimeString())
                    .Replace(ReportPlaceholders.TotalPlaceholder, FormatAmount(businessDayReport.Sales.Sum(s => s.Total)))
                    .Replace(ReportPlaceholders.SalesCountPlaceholder, businessDayReport.SalesCount.ToString())
                    .Replace(ReportPlaceholders.RefundsCountPlaceholder, businessDayReport.RefundsCount.ToString())
                    .Replace(ReportPlaceholders.TotalRefundsPlaceholder, FormatAmount(businessDayReport.Refunds.Sum(s => s.Total)));
    }

    private static string FormatAmount(decimal amount)
    {
        // Currency format with the configured number of decimals; with 2 the format is "c2", so
        // 12.5 prints as 12.50 in the current culture's currency style.
        return amount.ToString($"c{FormatProviderResolver.GetInstance().NumberOfDecimalPlacesDisplay}");
    }

    /// <summary>
    /// Exports one report template into the temp folder and adds the output path to exportedFiles
    /// only if the file appears. Errors are logged and swallowed, so one bad report does not stop
    /// the others or the email.
    /// </summary>
    private void Export(string reportName, ExportType exportType, List<string> exportedFiles, DateTime businessDay)
    {
        if (String.IsNullOrEmpty(reportName))
        {
            return;
        }

        try
        {
            logger.Info($"{nameof(SendBusinessDayReport)}: exporting report {reportName}");

            // Templates that do not exist locally are skipped silently apart from the log.
            string path = ReportFileHelper.GetLocalFileName(reportName, TranslationService.IsRightToLeft);

            if (File.Exists(path))
            {
                logger.Info($"{nameof(SendBusinessDayReport)}: report '{path}' found.");

                string extension = exportType == ExportType.Pdf ? ".pdf" : ".xls";
                // A matching default supplies the display name; otherwise the file name without
                // ".repx" is used. For example "Daily Sales.repx" with no match becomes
                // "daily_sales_" plus the timestamp and the extension.
                string name = ReportDefaults.Defaults.FirstOrDefault(r => r.FileName.Equals(reportName))?.Name ?? reportName.Replace(".repx", "");
                string destination = Path.Combine(Path.GetTempPath(), $"{name.ToLower().Replace(" ", "_")}_{DateTime.Now:yyyy-MM-dd-hh-mm-ss}{extension}");

                var args = new PrintPayload()
                {
                    FileName = path,
                    Destination = destination,
                    ExportType = exportType,
                    ExportDataOnly = exportType == ExportType.Excel,
                    ConnectionString = BrinevexContainer.Resolve<IReportingService>().GetConnectionString(),
                    Parameters = new Dictionary<string, object>()
                    {
                        { ReportParameters.BusinessDayStart, businessDay },
                        { ReportParameters.BusinessDayEnd, businessDay },
                        { ReportParameters.ExtendedData, DBNull.Value },
                        { ReportParameters.BaseCurrency, DBNull.Value },
                        { ReportParameters.TranslationCulture, DBNull.Value },
                        { ReportParameters.ReportCulture, DBNull.Value },
                        { ReportParameters.SessionCulture, DBNull.Value },
                        { ReportParameters.ReportNestingLevel, 1 }
                    }
                };

                BrinevexContainer.Resolve<IPrintService>().Export(args);

                if (File.Exists(destination))
                {
                    logger.Info($"{nameof(SendBusinessDayReport)}: report file saved to '{destination}'.");

                    exportedFiles.Add(destination);
                }
            }
        }
        catch (Exception ex)
        {
            logger.Error(ex);
        }
    }

    private static int GetDefaultSalesDocumentCounter()
    {
        return BrinevexContainer.Resolve<IDocumentService>().GetDefaultSalesDocumentCounter();
    }

    /// <summary>
    /// Unlike StartReportJob, this runs synchronously on the caller's thread and skips the
    /// configuration, time window and counter checks, and it does not update the stored counter.
    /// </summary>
    internal void SendDailyEmail()
    {
        this.SendReportEmail(null, Session.BusinessDay);
    }
    #endregion

    #region IDisposable Members
    public void Dispose()
    {
        // Nothing is released here; the call only suppresses finalization.
        GC.SuppressFinalize(this);
    }
    #endregion
}
