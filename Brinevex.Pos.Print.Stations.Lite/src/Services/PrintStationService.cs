/*
 * Serves IPrintStationService by passing every call straight to a PrintStationRepository, with no
 * checks or caching of its own. Link saves and configuration saves replace whole sets inside the
 * repository's transactions.
 */
using Brinevex.Pos.Print.Stations.Lite.Data;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Print.Stations.Models;
using Brinevex.Storage.Local.Services;
using System.Collections.Generic;

namespace Brinevex.Pos.Print.Stations.Lite.Services
{
    public class PrintStationService : LocalService, IPrintStationService
    {
        /// <summary>
        /// This field is static while the constructor assigns it, so constructing another service
        /// also replaces the repository used by every existing instance.
        /// </summary>
        private static PrintStationRepository repo;

        public PrintStationService()
        {
            repo = InitializeRepository<PrintStationRepository>();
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
        /// The repository's success flag is dropped. On success the repository has already set the
        /// new Id on station, so station.Id is the only sign of the result.
        /// </summary>
        public void Insert(PrintStation station)
        {
            repo.Insert(station);
        }

        public void Update(PrintStation station)
        {
            repo.Update(station);
        }

        public void Delete(object id)
        {
            repo.Delete(id);
        }

        public IEnumerable<PrintStation> GetProductPrintStations(object productId)
        {
            return repo.GetProductPrintStations(productId);
        }

        /// <summary>
        /// Replaces the product's full link set in one transaction, so an empty list removes all of
        /// its stations.
        /// </summary>
        public void SaveProductPrintStations(object productId, IEnumerable<PrintStation> stations)
        {
            repo.SaveProductPrintStations(productId, stations);
        }

        public IEnumerable<PrintStation> GetProductGroupPrintStations(object productGroupId)
        {
            return repo.GetProductGroupPrintStations(productGroupId);
        }

        public void SaveProductGroupPrintStations(object productGroupId, IEnumerable<PrintStation> stations)
        {
            repo.SaveProductGroupPrintStations(productGroupId, stations);
        }

        /// <summary>
        /// Replaces the printer links of every station with the given set, not just one
        /// configuration.
        /// </summary>
        public void SavePrintStationPrinterSelectionConfiguration(IEnumerable<PrintStationPrinterSelectionConfiguration> configurations)
        {
            repo.SavePrintStationPrinterSelectionConfigurations(configurations);
        }

        public IEnumerable<PrintStationPrinterSelectionConfiguration> GetPrintStationPrinterSelectionConfigurations()
        {
            return repo.GetPrintStationPrinterSelectionConfigurations();
        }

        /// <summary>
        /// Returns each ProductId with its list of station Ids, built from the whole link table.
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
