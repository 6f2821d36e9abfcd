using System.Collections.Generic;
using Brinevex.Pos.Print.Stations.Models;

namespace Brinevex.Pos.Print.Stations
{
    /// <summary>
    /// Contract for storing print stations and linking them to products and product groups.
    /// Identifiers are typed as object, so a caller must pass the same runtime type the
    /// implementation keys on: a boxed int and a boxed long never compare equal, even with the same
    /// value. The two dictionary getters return the whole relation at once, one list of identifiers
    /// per product or group key. This lets a caller resolve many items without making one call per
    /// item.
    /// </summary>
    public interface IPrintStationService
    {
        #region PrintStations

        /// <summary>
        /// Gets the print stations.
        /// </summary>
        /// <returns>The print stations.</returns>
        IEnumerable<PrintStation> GetPrintStations();

        /// <summary>
        /// Delete the specified id.
        /// </summary>
        /// <param name="id">Identifier.</param>
        void Delete(object id);

        /// <summary>
        /// Gets the print station.
        /// </summary>
        /// <returns>The print station.</returns>
        /// <param name="id">Identifier.</param>
        PrintStation GetPrintStation(object id);

        /// <summary>
        /// Insert the specified station.
        /// </summary>
        /// <param name="station">Station.</param>
        void Insert(PrintStation station);

        /// <summary>
        /// Update the specified station.
        /// </summary>
        /// <param name="station">Updated station.</param>
        void Update(PrintStation station);

        #endregion

        #region Product

        /// <summary>
        /// Gets the product print stations.
        /// </summary>
        /// <returns>The product print stations.</returns>
        /// <param name="productId">Product identifier.</param>
        IEnumerable<PrintStation> GetProductPrintStations(object productId);

        /// <summary>
        /// Saves the print stations for a product.
        /// </summary>
        /// <param name="productId">Product identifier.</param>
        /// <param name="stations">Stations.</param>
        void SaveProductPrintStations(object productId, IEnumerable<PrintStation> stations);

        #endregion

        #region ProductGroup

        /// <summary>
        /// Gets the product group print stations.
        /// </summary>
        /// <returns>The product group print stations.</returns>
        /// <param name="productGroupId">Product group identifier.</param>
        IEnumerable<PrintStation> GetProductGroupPrintStations(object productGroupId);

        /// <summary>
        /// Saves the print stations for a product group.
        /// </summary>
        /// <param name="productGroupId">Product group identifier.</param>
        /// <param name="stations">Stations.</param>
        void SaveProductGroupPrintStations(object productGroupId, IEnumerable<PrintStation> stations);

        #endregion

        #region PrintStationPrinterSelectionConfiguration

        /// <summary>
        /// Saves a print station printer selection configuration.
        /// </summary>
        /// <param name="configurations">Configurations.</param>
        void SavePrintStationPrinterSelectionConfiguration(IEnumerable<PrintStationPrinterSelectionConfiguration> configurations);

        /// <summary>
        /// Gets a print station printer selection configurations.
        /// </summary>
        /// <returns>The print station printer selection configurations.</returns>
        IEnumerable<PrintStationPrinterSelectionConfiguration> GetPrintStationPrinterSelectionConfigurations();


        /// <summary>
        /// Gets the products to print stations relation.
        /// </summary>
        /// <returns>The products print stations.</returns>
        Dictionary<object, List<object>> GetProductsPrintStations();

        /// <summary>
        /// Gets the product groups print stations.
        /// </summary>
        /// <returns>The product groups print stations.</returns>
        Dictionary<object, List<object>> GetProductGroupsPrintStations();

        #endregion
    }
}
