/*
 * Stores print stations and their links to products, product groups and per-register printer
 * selections in SQL tables. Single statements go through the inherited EntityRepository helpers;
 * replace-all saves go through a private transaction wrapper. Each Save method deletes the
 * existing links of one owner and inserts one row per supplied item, so the stored set becomes the
 * passed set. Reads either map station rows directly, build configuration objects through a
 * positional row mapper, or fold whole link tables into dictionaries keyed by owner id. Both
 * mappers are static and shared by all repository instances.
 */
using Brinevex.Data;
using Brinevex.Pos.Print.Stations.Models;
using Brinevex.Pos.Print.Stations.Pro.Data.RowMappers;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace Brinevex.Pos.Print.Stations.Pro.Data
{
    public class PrintStationRepository : EntityRepository<PrintStation>
    {
        /// <summary>
        /// OUTPUT INSERTED.[Id] makes the insert return the new identity value as a single scalar,
        /// which Insert reads back.
        /// </summary>
        private static readonly string INSERT = "INSERT INTO PrintStation (Name) OUTPUT INSERTED.[Id] VALUES (@Name)";

        private static readonly string UPDATE = "UPDATE PrintStation SET Name=@Name WHERE Id=@Id";

        private static readonly string SELECT_BY_PRODUCT_ID = "SELECT PS.Id, PS.Name FROM PrintStation PS INNER JOIN ProductPrintStation PPS ON PPS.PrintStationId = PS.Id WHERE PPS.ProductId = @ProductId";
        private static readonly string DELETE_PRODUCT_STATIONS = "DELETE FROM ProductPrintStation WHERE ProductId=@ProductId";
        private static readonly string INSERT_PRODUCT_STATIONS = "INSERT INTO ProductPrintStation (ProductId, PrintStationId) VALUES (@ProductId, @PrintStationId)";

        private static readonly string SELECT_BY_PRODUCT_GROUP_ID = "SELECT PS.Id, PS.Name FROM PrintStation PS INNER JOIN ProductGroupPrintStation PGPS ON PGPS.PrintStationId = PS.Id WHERE PGPS.ProductGroupId = @ProductGroupId";
        private static readonly string DELETE_PRODUCT_GROUP_STATIONS = "DELETE FROM ProductGroupPrintStation WHERE ProductGroupId=@ProductGroupId";
        private static readonly string INSERT_PRODUCT_GROUP_STATIONS = "INSERT INTO ProductGroupPrintStation (ProductGroupId, PrintStationId) VALUES (@ProductGroupId, @PrintStationId)";

        private static readonly string INSERT_PRINT_STATION_PRINT_SELECTION = "INSERT INTO PrintStationPosPrinterSelection (PrintStationId, PosPrinterSelectionId) VALUES (@PrintStationId, @PosPrinterSelectionId)";
        /// <summary>
        /// Removes only the link rows whose printer selection belongs to the given cash register.
        /// Links held by other registers stay, which keeps a save scoped to one register.
        /// </summary>
        private static readonly string DELETE_PRINT_STATION_PRINT_SELECTION = "DELETE PSPPS FROM PrintStationPosPrinterSelection PSPPS INNER JOIN PosPrinterSelection PPS ON PPS.Id = PSPPS.PosPrinterSelectionId WHERE PPS.CashRegisterId=@CashRegisterId";

        /// <summary>
        /// The column order is a contract with PrintStationPrinterSelectionConfigurationMapper,
        /// which reads ordinals 0 to 5. Both PS.Id and PPS.Id come back named Id, so reordering the
        /// columns or reading them by name would mix them up. Only stations linked to a selection
        /// of the register appear.
        /// </summary>
        private static readonly string SELECT_PRINT_STATION_CONFIGURATIONS = " SELECT  PS.Id, " +
                                                                             "        PS.Name," +
                                                                             "        PPS.Id," +
                                                                             "        PPS.[Key]," +
                                                                             "        PPS.PrinterName," +
                                                                             "        PPS.IsEnabled " +
                                                                             " FROM    PrintStation PS INNER JOIN " +
                                                                             "        PrintStationPosPrinterSelection S ON S.PrintStationId = PS.Id INNER JOIN " +
                                                                             "        PosPrinterSelection PPS ON PPS.Id = S.PosPrinterSelectionId" +
                                                                             " WHERE   PPS.CashRegisterId = @CashRegisterId";

        /// <summary>
        /// Both whole-table reads put the owner id first and the station id second, which is the
        /// positional layout EntityPrintStationRowMapper expects.
        /// </summary>
        private static readonly string SELECT_ALL_PRODUCT_PRINT_STATIONS = "SELECT ProductId, PrintStationId FROM ProductPrintStation";
        private static readonly string SELECT_ALL_PRODUCT_GROUP_PRINT_STATIONS = "SELECT ProductGroupId, PrintStationId FROM ProductGroupPrintStation";

        private static readonly Pos.Print.Stations.Pro.Data.RowMappers.PrintStationPrinterSelectionConfigurationMapper mapper = new Pos.Print.Stations.Pro.Data.RowMappers.PrintStationPrinterSelectionConfigurationMapper();
        private static readonly EntityPrintStationRowMapper entityStationRowMapper = new RowMappers.EntityPrintStationRowMapper();

        /// <summary>
        /// Runs the action on one opened transaction. If the action returns, the transaction
        /// commits; if it throws, the transaction rolls back and the exception is rethrown, so a
        /// save either replaces all links or leaves the old ones. The action must pass the given
        /// transaction to every statement it issues.
        /// </summary>
        private void InTransaction(Action<Connector, SqlTransaction> action)
        {
            using (var connector = new Connector())
            {
                using (var connection = new SqlConnection(Connector.ConnectionString))
                {
                    connection.Open();

                    using (var transaction = connection.BeginTransaction())
                    {
                        try
                        {
                            action(connector, transaction);

                            transaction.Commit();
                        }
                        catch (Exception ex)
                        {
                            transaction.Rollback();

                            throw ex;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true and sets entity.Id only when the returned id is positive. For example, an
        /// OUTPUT value of 7 gives entity.Id = 7 and true, while 0 leaves Id as it was and returns
        /// false.
        /// </summary>
        public override bool Insert(PrintStation entity)
        {
            int id = Get<int>(INSERT, QueryParameter.Single("Name", entity.Name));
            if (id > 0)
            {
                entity.Id = id;
            }

            return id > 0;
        }

        public void Update(PrintStation station)
        {
            Execute(UPDATE, new[]
                    {
                        new QueryParameter("Name", station.Name),
                        new QueryParameter("Id", station.Id)
                    });
        }

        public IEnumerable<PrintStation> GetProductPrintStations(object productId)
        {
            return GetEntities(SELECT_BY_PRODUCT_ID, QueryParameter.Single("ProductId", productId));
        }

        /// <summary>
        /// Deletes first, then inserts, inside one transaction. An empty stations sequence clears
        /// all links of the product. Each entry gets its own insert, so a station listed twice is
        /// inserted twice.
        /// </summary>
        public void SaveProductPrintStations(object productId, IEnumerable<PrintStation> stations)
        {
            InTransaction((connector, transaction) =>
            {
                connector.Execute(DELETE_PRODUCT_STATIONS, QueryParameter.Single("ProductId", productId), transaction);

                foreach (var station in stations)
                {
                    connector.Execute(INSERT_PRODUCT_STATIONS,
                        new[] { new QueryParameter("ProductId", productId), new QueryParameter("PrintStationId", station.Id) }, transaction);
                }
            });
        }

        internal IEnumerable<PrintStation> GetProductGroupPrintStations(object productGroupId)
        {
            return GetEntities(SELECT_BY_PRODUCT_GROUP_ID, QueryParameter.Single("ProductGroupId", productGroupId));
        }

        /// <summary>
        /// Uses the same delete-then-insert replacement as SaveProductPrintStations, applied to a
        /// product group's links.
        /// </summary>
        internal void SaveProductGroupPrintStations(object productGroupId, IEnumerable<PrintStation> stations)
        {
            InTransaction((connector, transaction) =>
            {
                connector.Execute(DELETE_PRODUCT_GROUP_STATIONS, QueryParameter.Single("ProductGroupId", productGroupId), transaction);

                foreach (var station in stations)
                {
                    connector.Execute(INSERT_PRODUCT_GROUP_STATIONS,
                        new[] { new QueryParameter("ProductGroupId", productGroupId), new QueryParameter("PrintStationId", station.Id) }, transaction);
                }
            });
        }

        /// <summary>
        /// Replaces the register's station-to-selection links. Every configuration needs a non-null
        /// PrintStation and Selection, whose ids become the new link row.
        /// </summary>
        public void SavePrintStationPrinterSelectionConfiguration(object cashRegisterId, IEnumerable<PrintStationPrinterSelectionConfiguration> configurations)
        {
            InTransaction((connector, transaction) =>
            {
                connector.Execute(DELETE_PRINT_STATION_PRINT_SELECTION, QueryParameter.Single("CashRegisterId", cashRegisterId), transaction);

                foreach (var configuration in configurations)
                {
                    connector.Execute(INSERT_PRINT_STATION_PRINT_SELECTION,
                        new[] { new QueryParameter("PrintStationId", configuration.PrintStation.Id), new QueryParameter("PosPrinterSelectionId", configuration.Selection.Id) }, transaction);
                }
            });
        }

        public IEnumerable<PrintStationPrinterSelectionConfiguration> GetPrintStationPrinterSelectionConfigurations(object cashRegisterId)
        {
            return GetList(SELECT_PRINT_STATION_CONFIGURATIONS, QueryParameter.Single("CashRegisterId", cashRegisterId), mapper);
        }

        /// <summary>
        /// Maps each product id to the ids of its stations. The row mapper packs the whole result
        /// into one dictionary inside a one-element sequence, which First unwraps. Products without
        /// links are absent rather than mapped to empty lists.
        /// </summary>
        public Dictionary<object, List<object>> GetProductsPrintStations()
        {
            return GetList(SELECT_ALL_PRODUCT_PRINT_STATIONS, entityStationRowMapper).First();
        }

        public Dictionary<object, List<object>> GetProductGroupsPrintStations()
        {
            return GetList(SELECT_ALL_PRODUCT_GROUP_PRINT_STATIONS, entityStationRowMapper).First();
        }
    }
}
