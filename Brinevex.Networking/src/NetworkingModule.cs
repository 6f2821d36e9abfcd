/*
 * Module entry point for the networking build: Initialize hooks license checks to two application
 * events and registers one service instance per facade interface in BrinevexContainer. Other code,
 * such as AppTitleProvider and the version plugin, resolves these registrations, so they exist
 * only after this module has initialized. The license handlers create a new LicenseManager each
 * time, which works because its cached product is static.
 */
using Brinevex.Common.Logging;
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common;
using Brinevex.Pos.Common.Events.Bootstrap;
using Brinevex.Pos.Core;
using System;
using System.Windows;
using Brinevex.Networking.Services;
using Brinevex.Networking.Data;
using Brinevex.Pos.Facade.Services.Impl;
using Brinevex.Pos.Facade.Services;
using Brinevex.Pos.Facade;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Core.Attributes;

namespace Brinevex.Networking
{
    [Brinevex.Realm.LicensedModule("0F090852-BB69-4855-9009-EC7E941537C3", "Brinevex Pro", true)]
    [Brinevex.Modularity.Module(Name = "Brinevex.Networking")]
    [LocalizedAssemblyLocation(@"Modules\Brinevex.Networking\Lang")]
    public class NetworkingModule : LocalizedModule
    {
        /// <summary>
        /// Matches the id in the LicensedModule attribute on this class.
        /// </summary>
        internal const string ModuleId = "0F090852-BB69-4855-9009-EC7E941537C3";

        private static readonly ILogger _logger = LoggerFactory.GetLogger<NetworkingModule>();

        /// <summary>
        /// Initialize module
        /// </summary>
        public override void Initialize()
        {
            _logger.Info(@"Initializing networking module...");

            // Register events 
            RegisterEvents();
        }

        private void RegisterEvents()
        {
            // After bootstrap finishes, checks the license and shows any expiry dialog or warning
            // that is due.
            EventAggregator.Instance.GetEvent<BootstrapCompletedEvent>().Subscribe((e) =>
            {
                var licenseManager = new LicenseManager();
                licenseManager.Validate();
            });

            // When the license changes, drops the cached product so the next check reloads it.
            EventAggregator.Instance.GetEvent<LicenseChangedEvent>().Subscribe((e) =>
            {
                var licenseManager = new LicenseManager();
                licenseManager.Reset();
            });

            _logger.Debug(@"Registering IConnectionService implementation...");
            // Each call registers an instance created here, at module initialization, not when it
            // is first used.
            BrinevexContainer.Register<IConnectionService>(new ConnectionService());
            _logger.Debug(@"Registering ICompanyService implementation...");
            BrinevexContainer.Register<ICompanyService>(new CompanyService());
            _logger.Debug(@"Registering ICashRegisterService implementation...");
            BrinevexContainer.Register<ICashRegisterService>(new CashRegisterService());
            _logger.Debug(@"Registering IUserService implementation...");
            BrinevexContainer.Register<IUserService>(new UserService());
            _logger.Debug(@"Registering IMigrationService implementation...");
            BrinevexContainer.Register<IMigrationService>(new MigrationService());
            _logger.Debug(@"Registering IProductService implementation...");
            BrinevexContainer.Register<IProductService>(new ProductService());
            _logger.Debug(@"Registering IApplicationService implementation...");
            BrinevexContainer.Register<IApplicationService>(new ApplicationService());
            _logger.Debug(@"Registering ICustomerService implementation...");
            BrinevexContainer.Register<ICustomerService>(new CustomerService());
            _logger.Debug(@"Registering IOrderService implementation...");
            BrinevexContainer.Register<IOrderService>(new OrderService());
            _logger.Debug(@"Registering IPrinterProviderService implementation...");
            BrinevexContainer.Register<IPrinterProviderService>(new PrinterProviderService());
            _logger.Debug(@"Registering IFloorPlanService implementation...");
            BrinevexContainer.Register<IFloorPlanService>(new FloorPlanService());
            _logger.Debug(@"Registering IDocumentService implementation...");
            BrinevexContainer.Register<IDocumentService>(new DocumentService());
            _logger.Debug(@"Registering IReportingService implementation...");
            BrinevexContainer.Register<IReportingService>(new ReportingService());
            _logger.Debug(@"Registering IVoidService implementation...");
            // The void, template and credit services receive repositories built here that are not
            // registered themselves.
            BrinevexContainer.Register<IVoidService>(new Pos.Facade.Services.Impl.VoidService(new VoidedItemRepository()));
            _logger.Debug(@"Registering ITemplateService implementation...");
            BrinevexContainer.Register<ITemplateService>(new TemplateService(new TemplateRepository()));
            _logger.Debug(@"Registering IDocumentNumberService implementation...");
            BrinevexContainer.Register<IDocumentNumberService>(new DocumentNumberService());
            _logger.Debug(@"Registering ICreditService implementation...");
            BrinevexContainer.Register<ICreditService>(new CreditService(new CreditRepository()));
        }
    }
}
