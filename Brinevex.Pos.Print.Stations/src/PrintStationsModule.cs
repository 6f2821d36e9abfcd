/*
 * Registers the print stations module. On initialization it subscribes to two events: when
 * bootstrap completes, a new LicenseChecker checks the license and notifies, and when the license
 * changes, a new one calls ResetProduct.
 */
using Brinevex.Common.Logging;
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common.Events.Bootstrap;
using Brinevex.Pos.Core;
using Brinevex.Realm;

[LicensedModule("7D4EC33A-2744-4763-B09C-F7228537710C", "Print stations", false)]
[MinVersion(PrintStationsModule.Version)]
[LocalizedAssemblyLocation(@"Modules\Brinevex.Pos.Print.Stations\Lang")]
[Module(Name = "Brinevex.Pos.Print.Stations")]
public class PrintStationsModule : LocalizedModule
{
    /// <summary>
    /// Same identifier as the one given in the LicensedModule attribute.
    /// </summary>
    internal const string ModuleId = "7D4EC33A-2744-4763-B09C-F7228537710C";
    private static readonly ILogger _logger = LoggerFactory.GetLogger<PrintStationsModule>();
    /// <summary>
    /// Version that the MinVersion attributes on this module's types refer to.
    /// </summary>
    public const string Version = "1.40.1.0";

    public override void Initialize()
    {
        _logger.Debug("Initializing");

        Subscribe();
    }

    private void Subscribe()
    {
        EventAggregator.Instance.GetEvent<BootstrapCompletedEvent>().Subscribe((args) =>
        {
            new LicenseChecker().CheckAndNotify();
        });

        EventAggregator.Instance.GetEvent<LicenseChangedEvent>().Subscribe((args) =>
        {
            new LicenseChecker().ResetProduct();
        });
    }
}
