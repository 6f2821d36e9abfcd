/*
 * Exposes print station operations by forwarding each call to one static PrintStationRepository
 * shared by all service instances. The printer selection configuration methods add the current
 * cash register's id, read from the cash register service on every call, so those reads and saves
 * cover only that register.
 */
using Brinevex.Common.Logging;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Facade.Services;
using Brinevex.Pos.Print.Stations.Models;
using Brinevex.Pos.Print.Stations.Pro.Data;
using System.Collections.Generic;

namespace Brinevex.Pos.Print.Stations.Pro.Services
{
    public class PrintStationService : IPrintStationService
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger<PrintStationService>();

        private static readonly PrintStationRepository repo = new PrintStationRepository();

        /// <summary>
        /// Static and lazily filled: the first access resolves the service from the container, and
        /// every later access, from any instance, reuses it.
        /// </summary>
        private static ICashRegisterService _cashRegisterService;
        protected ICashRegisterService CashRegisterService
        {
            get
            {
                if (_cashRegisterService == null)
                {
                    _cashRegisterService = BrinevexContainer.Resolve<ICashRegisterService>();
                }

                return _cashRegisterService;
            }
        }

        /// <summary>
        /// Evaluated anew on each use, so a change of the current register is seen by the next
        /// call.
        /// </summary>
        private Core.Models.CashRegister CashRegister => CashRegisterService.Current;

        public void Delete(object id)
        {
            repo.Delete(id);
        }

        public PrintStation GetPrintStation(object id)
        {
            return repo.GetById(id);
        }

        public IEnumerable<PrintStation> GetPrintStations()
        {
            return repo.All();
        }

        /// <summary>
        /// The repository's boolean result is discarded. After a successful insert, the station's
        /// Id holds the new value.
        /// </summary>
        public void Insert(PrintStation station)
        {
            repo.Insert(station);
        }

        public void Update(PrintStation station)
        {
            repo.Update(station);
        }

        public IEnumerable<PrintStation> GetProductPrintStations(object productId)
        {
            return repo.GetProductPrintStations(productId);
        }

        public void SaveProductPrintStations(object productId, IEnumerable<PrintStation> stations)
        {
            repo.SaveProductPrintStations(productId, stations);
        }

        public void SaveProductGroupPrintStations(object productGroupId, IEnumerable<PrintStation> stations)
        {
            repo.SaveProductGroupPrintStations(productGroupId, stations);
        }

        public IEnumerable<PrintStation> GetProductGroupPrintStations(object productGroupId)
        {
            return repo.GetProductGroupPrintStations(productGroupId);
        }

        /// <summary>
        /// Replaces only the links of the current register's printer selections; other registers
        /// keep theirs.
        /// </summary>
        public void SavePrintStationPrinterSelectionConfiguration(IEnumerable<PrintStationPrinterSelectionConfiguration> configurations)
        {
            repo.SavePrintStationPrinterSelectionConfiguration(CashRegister.Id, configurations);
        }

        public IEnumerable<PrintStationPrinterSelectionConfiguration> GetPrintStationPrinterSelectionConfigurations()
        {
            return repo.GetPrintStationPrinterSelectionConfigurations(CashRegister.Id);
        }

        /// <summary>
        /// Returns every product that has links, keyed by product id, with its station ids.
        /// </summary>
        public Dictionary<object, List<object>> GetProductsPrintStations()
        {
            return repo.GetProductsPrintStations();
        }

        public Dictionary<object, List<object>> GetProductGroupsPrintStations()
        {
            return repo.GetProductGroupsPrintStations();
        }
    }
}
