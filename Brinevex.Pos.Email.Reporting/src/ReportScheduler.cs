/*
 * Arranges automatic sending of business-day reports by email according to Config. Configure runs
 * at construction and again after each settings or license change. It drops the previous
 * day-closed subscription and timer handler, then, if a recipient is set, asks
 * LicenseExpirationNotifier to set the license flag and continue into Start. Start, when the
 * sender can send and the status matches IsEnabled, may start a recurring timer and send a
 * catch-up report. It also subscribes to day closing when Z reports are enabled.
 */
using Brinevex.Common.Logging;
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Core;
using Brinevex.Pos.Email.Reporting;
using Brinevex.Pos.Facade.Services;
using System;
using System.Globalization;
using System.Timers;

internal class ReportScheduler
{
    private static readonly ILogger logger;
    /// <summary>
    /// Replaced on each Start; Configure stops the previous one and removes its handler.
    /// </summary>
    private Timer timer;
    private bool isEnabled;
    /// <summary>
    /// One sender is shared by timer sends, catch-up sends and day-close jobs.
    /// </summary>
    private TestMailSender mailSender = new TestMailSender();

    internal ReportScheduler()
    {
        this.Configure();
        // Later settings and license changes rerun Configure so the schedule follows the new
        // state.
        EventAggregator.Instance.GetEvent<SettingsChangedEvent>().Subscribe(new Action<SettingsChangedPayload>(this.OnSettingsChanged));
        EventAggregator.Instance.GetEvent<LicenseChangedEvent>().Subscribe(new Action<LicenseChangedEventArgs>(this.OnLicenseChanged));
    }

    private void Configure()
    {
        // Unsubscribing first keeps repeated Configure calls from stacking day-closed handlers;
        // Start subscribes again only when Z reports are enabled.
        EventAggregator.Instance.GetEvent<DayClosedEvent>().Unsubscribe(new Action<DayCloseEvenPayload>(this.OnDayClosed));
        if (this.timer != null)
        {
            this.timer.Elapsed -= new ElapsedEventHandler(this.OnTimerElapsed);
            this.timer.Stop();
        }
        // With a blank recipient nothing is scheduled, and the old timer stays stopped.
        if (!string.IsNullOrWhiteSpace(((Config)Config.Instance).Recipient))
            LicenseExpirationNotifier.ApplyLicenseStatus((object)this, new Action<object>(this.OnLicenseStatusApplied));
        else
            ReportScheduler.logger.Info(i.a(14974));
    }

    private void Start(object status)
    {
        if (!this.mailSender.CanSend)
            return;
        // Proceeds only when the status text equals the text form of IsEnabled.
        if (status.Equals((object)this.IsEnabled.ToString()))
        {
            if (((Config)Config.Instance).IsRecurringSendEnabled)
            {
                if (((Config)Config.Instance).Interval > 0)
                {
                    ReportScheduler.logger.Info(string.Format(i.a(14888), (object)((Config)Config.Instance).Interval));
                    // Minutes become milliseconds: an interval of 60 gives 3,600,000.
                    int milliseconds = (int)TimeSpan.FromMinutes((double)((Config)Config.Instance).Interval).TotalMilliseconds;
                    this.timer = new Timer((double)milliseconds);
                    this.timer.Elapsed += new ElapsedEventHandler(this.OnTimerElapsed);
                    this.timer.Start();
                    // Keeps the timer reachable at this point so it is not collected while
                    // running.
                    GC.KeepAlive((object)this.timer);
                    try
                    {
                        // Reads a stored timestamp, parses it as local time in a fixed format, and
                        // sends one report at once if it is older than the interval. With an
                        // interval of 60 and a last value 90 minutes ago, a report is sent.
                        string str = BrinevexContainer.Resolve<IApplicationService>().GetProperty(i.a(15081))?.Value;
                        if (str != null && (DateTime.Now - DateTime.ParseExact(str, i.a(15044), (System.IFormatProvider)CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal)).TotalMinutes > (double)((Config)Config.Instance).Interval)
                        {
                            ReportScheduler.logger.Info(i.a(15056));
                            this.mailSender.SendBusinessDayReport();
                        }
                    }
                    catch (Exception ex)
                    {
                        // A resolve or parse failure is logged, and the timer already started
                        // keeps running.
                        ReportScheduler.logger.Error(i.a(14999), ex);
                    }
                }
                else
                    ReportScheduler.logger.Warning(string.Format(i.a(14697), (object)((Config)Config.Instance).Interval));
            }
            // Z report sending is independent of the recurring-send setting.
            if (((Config)Config.Instance).IsZReportEnabled)
            {
                ReportScheduler.logger.Info(i.a(14608));
                EventAggregator.Instance.GetEvent<DayClosedEvent>().Subscribe(new Action<DayCloseEvenPayload>(this.OnDayClosed));
            }
        }
    }

    /// <summary>
    /// System.Timers.Timer raises Elapsed on a thread-pool thread, so sends run off the UI thread.
    /// </summary>
    private void OnTimerElapsed(object sender, ElapsedEventArgs e)
    {
        this.mailSender.SendBusinessDayReport();
    }

    private void OnDayClosed(DayCloseEvenPayload payload)
    {
        ReportScheduler.logger.Info(string.Format(i.a(14846), (object)payload.Report?.Number));
        // Starts a report job for the closed day's date and report number.
        this.mailSender.StartReportJob(payload.Date, new int?(payload.Report.Number));
    }

    /// <summary>
    /// Start compares this value with the status; nothing in this class writes it directly.
    /// </summary>
    public bool IsEnabled
    {
        get
        {
            return this.isEnabled;
        }
        set
        {
            this.isEnabled = value;
        }
    }

    private void OnSettingsChanged(SettingsChangedPayload payload)
    {
        this.Configure();
    }

    private void OnLicenseChanged(LicenseChangedEventArgs args)
    {
        this.Configure();
    }

    /// <summary>
    /// Continuation passed to ApplyLicenseStatus: logs the status, then hands it to Start.
    /// </summary>
    private void OnLicenseStatusApplied(object status)
    {
        ReportScheduler.logger.Debug(string.Format(i.a(14727), status));
        this.Start(status);
    }

    static ReportScheduler()
    {
        ReportScheduler.logger = LoggerFactory.GetLogger<ReportScheduler>();
    }
}
