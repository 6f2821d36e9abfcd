/*
 * Module start-up that creates the customer display service and registers it in the container. If
 * the display is enabled, it sends the reset command once. Failures are logged and shown to the
 * user as notifications, so a bad display setup never stops the module from loading.
 */
using Brinevex.Common.Logging;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using System;
using System.Reflection;
using Brinevex.Pos.Facade.Services;
using Services;
using Brinevex.Common.Text;

namespace Brinevex.Pos.CustomerDisplay
{
    [Module(Name = "Brinevex.Pos.CustomerDisplay")]
    [LocalizedAssemblyLocation(@"Modules\Brinevex.Pos.CustomerDisplay\Lang")]
    public class CustomerDisplayModule : LocalizedModule
    {
        private static ILogger logger = Brinevex.Common.Logging.LoggerFactory.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        public override void Initialize()
        {
            logger.Debug("Initializing Brinevex.Pos.CustomerDisplay module");

            var service = new CustomerDisplayService();

            // Registration comes before the display is initialized, so the service stays
            // resolvable even when initialization fails.
            BrinevexContainer.Register<ICustomerDisplayService>(service);

            if (service.IsEnabled)
            {
                try
                {
                    // InitializeDisplay builds the SerialPort outside its own try block, so an
                    // invalid baud rate or data bits value reaches the first catch here as
                    // ArgumentOutOfRangeException. That case gets a translated message. Any other
                    // exception falls to the general catch.
                    service.InitializeDisplay();
                }
                catch (ArgumentOutOfRangeException ex)
                {
                    logger.Error(ex);

                    EventAggregator.Instance.GetEvent<NotificationEvent>().Publish(new Notification(TranslationService.GetTranslation("CustomerDisplay.Error.InvalidPortSettings"), NotificationMessageType.Error));
                }
                catch (Exception ex2)
                {
                    logger.Error(ex2);

                    // The null-conditional Trim keeps a null Message from throwing; the
                    // notification then just has no text.
                    EventAggregator.Instance.GetEvent<NotificationEvent>().Publish(new Notification(ex2.Message?.Trim(), NotificationMessageType.Error));
                }
            }
        }
    }
}
