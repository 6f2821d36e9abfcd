/*
 * Stores print stations in a local SQLite file and links them to products, product groups and
 * printer selections through three link tables. Single station rows go through the inherited
 * Execute and GetList helpers. Each save of a link set runs inside InTransaction, which deletes
 * the old links and inserts the new ones on one connection, so a failure leaves the previous links
 * in place. Reads come back in one of three forms: PrintStation lists joined through a link table,
 * full station-to-printer configurations, or dictionaries that group every link row by the Id of
 * its product or group.
 */
using Brinevex.Data.SQLite;
using Brinevex.Pos.Print.Stations.Lite.Data.RowMappers;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Print.Stations.Models;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;

namespace Brinevex.Pos.Print.Stations.Lite.Data
{
    /// <summary>
    /// Adds Update and the link-table queries to the generic repository. The SQL uses SQLite's
    /// colon parameter prefix, so each name passed to SQLiteQueryParameter must match the text
    /// after the colon.
    /// </summary>
    public class PrintStationRepository : DataRepository<PrintStation>
    {
        private static readonly string INSERT = "INSERT INTO PrintStation (Name) VALUES (:Name)";

        private static readonly string DELETE_PRODUCT_STATIONS = "DELETE FROM ProductPrintStation WHERE ProductId=:ProductId";

        private static readonly string INSERT_PRODUCT_STATIONS = "INSERT INTO ProductPrintStation (ProductId, PrintStationId) VALUES (:ProductId, :PrintStationId)";

        private static readonly string UPDATE = "UPDATE PrintStation SET Name=:Name WHERE Id=:Id";

        /// <summary>
        /// Returns only the stations that have a link row for the product; here PPS is the
        /// ProductPrintStation link table.
        /// </summary>
        private static readonly string SELECT_BY_PRODUCT_ID =
            "SELECT PS.Id, PS.Name FROM PrintStation PS " +
            "INNER JOIN ProductPrintStation PPS ON PPS.PrintStationId = PS.Id " +
            "WHERE PPS.ProductId = :ProductId";

        private static readonly string DELETE_PRODUCT_GROUP_STATIONS = "DELETE FROM ProductGroupPrintStation WHERE ProductGroupId=:ProductGroupId";

        private static readonly string INSERT_PRODUCT_GROUP_STATIONS = "INSERT INTO ProductGroupPrintStation (ProductGroupId, PrintStationId) VALUES (:ProductGroupId, :PrintStationId)";

        private static readonly string SELECT_BY_PRODUCT_GROUP_ID =
            "SELECT PS.Id, PS.Name FROM PrintStation PS " +
            "INNER JOIN ProductGroupPrintStation PGPS ON PGPS.PrintStationId = PS.Id " +
            "WHERE PGPS.ProductGroupId = :ProductGroupId";

        private static readonly string INSERT_PRINT_STATION_PRINT_SELECTION = "INSERT INTO PrintStationPosPrinterSelection (PrintStationId, PosPrinterSelectionId) VALUES (:PrintStationId, :PosPrinterSelectionId)";

        /// <summary>
        /// Has no WHERE clause, so it clears the station-to-printer links of every station before
        /// the full set is written again.
        /// </summary>
        private static readonly string DELETE_PRINT_STATION_PRINT_SELECTION = "DELETE FROM PrintStationPosPrinterSelection";

        /// <summary>
        /// Column order is fixed, because the configuration mapper reads ordinals 0 to 5 as station
        /// Id, station Name, selection Id, Key, PrinterName and IsEnabled. Here PPS means
        /// PosPrinterSelection, not the link table. The inner joins drop any station that has no
        /// printer selection.
        /// </summary>
        private static readonly string SELECT_PRINT_STATION_CONFIGURATIONS =
               @" SELECT  PS.Id, 
                                        PS.Name,
                                        PPS.Id,
                                        PPS.Key,
                                        PPS.PrinterName,
                                        PPS.IsEnabled 
                                FROM    PrintStation PS INNER JOIN 
                                        PrintStationPosPrinterSelection S ON S.PrintStationId = PS.Id INNER JOIN 
                                        PosPrinterSelection PPS ON PPS.Id = S.PosPrinterSelectionId";

        private static readonly string SELECT_ALL_PRODUCT_PRINT_STATIONS = "SELECT ProductId, PrintStationId FROM ProductPrintStation";

        /// <summary>
        /// Neither mapper has any fields, so one static instance of each serves every call.
        /// </summary>
        private static readonly PrintStationPrinterSelectionConfigurationMapper mapper = new PrintStationPrinterSelectionConfigurationMapper();
        private static readonly EntityPrintStationRowMapper entityStationRowMapper = new EntityPrintStationRowMapper();

        private static readonly string SELECT_ALL_PRODUCT_GROUP_PRINT_STATIONS = "SELECT ProductGroupId, PrintStationId FROM ProductGroupPrintStation";


        /// <summary>
        /// Opens a fresh connection from DataFile, starts a transaction, and hands both the
        /// connector and the connection to the action. The action passes that connection to each
        /// Execute so the statements run where the transaction is open. Commit runs only if the
        /// action returns normally; any exception rolls back all of the action's statements and is
        /// thrown on to the caller.
        /// </summary>
        void InTransaction(System.Action<Connector, SQLiteConnection> action)
        {
            using (var connector = new Connector(DataFile))
            {
                using (var connection = connector.GetConnection())
                {
                    connection.Open();

                    using (var transaction = connection.BeginTransaction())
                    {
                        try
                        {
                            action(connector, connection);

                            transaction.Commit();
                        }
                        catch (System.Exception ex)
                        {
                            transaction.Rollback();

                            throw ex;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Execute returns the affected row count and an Id through id. The Id is copied onto the
        /// entity only when a row was written: one inserted row gives res 1 and sets entity.Id,
        /// while 0 leaves the old Id and returns false.
        /// </summary>
        public override bool Insert(PrintStation entity)
        {
            long id = 0;

            var res = Execute(INSERT, SQLiteQueryParameter.Single("Name", entity.Name), out id);

            if (res > 0)
            {
                entity.Id = id;
            }

            return res > 0;
        }

        /// <summary>
        /// The affected row count is discarded, so the caller cannot tell whether a row with that
        /// Id existed.
        /// </summary>
        public void Update(PrintStation entity)
        {
            Execute(UPDATE, new[] { new SQLiteQueryParameter("Id", entity.Id), new SQLiteQueryParameter("Name", entity.Name) });
        }

        public IEnumerable<PrintStation> GetProductPrintStations(object productId)
        {
            using (var connector = new Connector(DataFile))
            {
                return connector.Select<PrintStation>(SELECT_BY_PRODUCT_ID, SQLiteQueryParameter.Single("ProductId", productId));
            }
        }

        /// <summary>
        /// Replaces the product's whole link set. After the delete, each station in the list gets
        /// one row, so an empty list leaves the product with no stations and a repeated Id is
        /// inserted twice. Only station.Id is read.
        /// </summary>
        public void SaveProductPrintStations(object productId, IEnumerable<PrintStation> stations)
        {
            InTransaction((connector, connection) =>
            {
                // delete product stations
                connector.Execute(DELETE_PRODUCT_STATIONS, SQLiteQueryParameter.Single("ProductId", productId), connection);

                // insert stations that are selected
                foreach (var station in stations)
                {
                    connector.Execute(INSERT_PRODUCT_STATIONS, new[] { new SQLiteQueryParameter("ProductId", productId), new SQLiteQueryParameter("PrintStationId", station.Id) }, connection);
                }
            });
        }

        public IEnumerable<PrintStation> GetProductGroupPrintStations(object productGroupId)
        {
            using (var connector = new Connector(DataFile))
            {
                return connector.Select<PrintStation>(SELECT_BY_PRODUCT_GROUP_ID, SQLiteQueryParameter.Single("ProductGroupId", productGroupId));
            }
        }

        /// <summary>
        /// Follows the same delete-then-insert pattern as SaveProductPrintStations, applied to the
        /// product group link table.
        /// </summary>
        public void SaveProductGroupPrintStations(object productGroupId, IEnumerable<PrintStation> stations)
        {
            InTransaction((connector, connection) =>
            {
                // delete product group stations
                connector.Execute(DELETE_PRODUCT_GROUP_STATIONS, SQLiteQueryParameter.Single("ProductGroupId", productGroupId), connection);

                // insert stations that are selected
                foreach (var station in stations)
                {
                    connector.Execute(INSERT_PRODUCT_GROUP_STATIONS, new[] { new SQLiteQueryParameter("ProductGroupId", productGroupId), new SQLiteQueryParameter("PrintStationId", station.Id) }, connection);
                }
            });
        }

        /// <summary>
        /// Replaces the links of all stations at once, not of one station, so an empty sequence
        /// leaves no station with a printer selection. Each configuration needs a non-null
        /// PrintStation and Selection, because their Ids fill the link row.
        /// </summary>
        public void SavePrintStationPrinterSelectionConfigurations(IEnumerable<PrintStationPrinterSelectionConfiguration> configurations)
        {
            InTransaction((connector, connection) =>
            {
                // first delete all configurations
                connector.Execute(DELETE_PRINT_STATION_PRINT_SELECTION, (IEnumerable<SQLiteQueryParameter>)null, connection);

                foreach (var config in configurations)
                {
                    connector.Execute(INSERT_PRINT_STATION_PRINT_SELECTION,
                        new[]
                        {
                            new SQLiteQueryParameter("PrintStationId", config.PrintStation.Id),
                            new SQLiteQueryParameter("PosPrinterSelectionId", config.Selection.Id)
                        },
                        connection);
                }
            });
        }

        public IEnumerable<PrintStationPrinterSelectionConfiguration> GetPrintStationPrinterSelectionConfigurations()
        {
            // Each joined row becomes one configuration, so a station linked to two selections
            // appears twice.
            return GetList(SELECT_PRINT_STATION_CONFIGURATIONS, mapper);
        }

        /// <summary>
        /// The extractor returns a list that holds one dictionary, which First takes. It maps each
        /// ProductId to its station Ids: rows (7,1), (7,3), (9,1) give {7: [1, 3], 9: [1]}.
        /// </summary>
        public Dictionary<object, List<object>> GetProductsPrintStations()
        {
            return GetList(SELECT_ALL_PRODUCT_PRINT_STATIONS, entityStationRowMapper).First();
        }

        public Dictionary<object, List<object>> GetProductGroupsPrintStations()
        {
            // Uses the same grouping as GetProductsPrintStations, keyed by ProductGroupId.
            return GetList(SELECT_ALL_PRODUCT_GROUP_PRINT_STATIONS, entityStationRowMapper).First();
        }
    }
}
