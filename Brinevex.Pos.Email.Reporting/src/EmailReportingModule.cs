/*
 * Registers the email reporting module with its dependencies, language folder, minimum version and
 * licence, and once bootstrap completes it shows the licence notification and starts the report
 * scheduler.
 */
using Brinevex.Common.Logging;
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common.Events.Bootstrap;
using Brinevex.Pos.Core;
using Brinevex.Realm;

[Module(Name = "Brinevex.Pos.Email.Reporting")]
[ModuleDependency("Brinevex.Pos.ReceiptPrinter")]
[ModuleDependency("Brinevex.Pos.Print")]
[ModuleDependency("Brinevex.Pos.Email")]
[LocalizedAssemblyLocation("Modules\\Brinevex.Pos.Email.Reporting\\Lang")]
[MinVersion(EmailReportingModule.Version)]
[LicensedModule("70A98501-3718-404C-BD41-8134389D83BA", "Email reporting", false)]
public class EmailReportingModule : LocalizedModule
{
    /// <summary>
    /// Same GUID as the LicensedModule attribute, which repeats the literal instead of using this
    /// constant.
    /// </summary>
    internal const string ModuleId = "70A98501-3718-404C-BD41-8134389D83BA";
    /// <summary>
    /// Must stay a const because the MinVersion attribute takes it, and attribute arguments must be
    /// compile-time constants.
    /// </summary>
    public const string Version = "1.38.1.0";
    private static readonly ILogger _logger = LoggerFactory.GetLogger<EmailReportingModule>();

    /// <summary>
    /// Both handlers run once bootstrap finishes, when licence and settings services are available.
    /// </summary>
    public override void Initialize()
    {
        EmailReportingModule._logger.Debug(i.a(15179));
        // A new notifier is created each time the event is raised, so no notifier state carries
        // over between raises.
        EventAggregator.Instance.GetEvent<BootstrapCompletedEvent>().Subscribe((System.Action<BootstrapEventPayload>) (payload => new LicenseExpirationNotifier().ShowLicenseNotification()));
        // The scheduler is not stored anywhere. It stays reachable through its event
        // subscriptions.
        EventAggregator.Instance.GetEvent<BootstrapCompletedEvent>().Subscribe((System.Action<BootstrapEventPayload>) (payload => new ReportScheduler()));
    }
}
