/*
 * Clears business data from the point-of-sale database and takes verified backups. ResetDatabase
 * always removes documents, Z reports, starting cash, stock, voids and counters, and resets their
 * identities so numbering starts again. On request it also removes customers, or products together
 * with open orders, promotions, product groups and taxes. All of these statements run in one
 * transaction on a freshly opened connection. Backup writes the configured database to a file and
 * then verifies it, and GetDefaultBackupPath asks the server for its own backup folder.
 */
using System.Data.SqlClient;
using Brinevex.Data;
using Brinevex.Pos.Core;

namespace Brinevex.Networking.Data
{
    public class BackupRepository : Repository
    {
        /// <summary>
        /// Reseeds the identity to 0 only when SQL Server has already issued an identity value for
        /// the table (last_value is not null), so with an increment of 1 the next row gets 1. On a
        /// table that never held a row, reseeding to 0 would make the first row take 0 instead, and
        /// the guard avoids that. string.Format fills {0} with one table name per field below.
        /// </summary>
        private static string _CHECK_RESEED_PATTERN = @"IF EXISTS (SELECT 1 FROM sys.identity_columns WHERE [object_id] = OBJECT_ID(N'{0}', N'U') AND last_value IS NOT NULL)
                                                        BEGIN
                                                            DBCC CHECKIDENT('{0}', RESEED, 0)
                                                        END;";

        private static readonly string DELETE_DOCUMENTS = "DELETE FROM Document";
        private static readonly string RESEED_DOCUMENTS_IDENT = string.Format(_CHECK_RESEED_PATTERN, "Document");

        /// <summary>
        /// DocumentItem and Payment only get a reseed command, and no DELETE in this class targets
        /// those tables.
        /// </summary>
        private static readonly string RESEED_DOCUMENT_ITEMS_IDENT = string.Format(_CHECK_RESEED_PATTERN, "DocumentItem");

        /// <summary>
        /// Keeps the customer with Id 1 and removes every other customer.
        /// </summary>
        private static readonly string DELETE_CUSTOMERS = "DELETE FROM Customer WHERE Id > 1";
        /// <summary>
        /// Unlike the pattern, this always reseeds to 1, so with an increment of 1 the next
        /// customer gets Id 2 and does not clash with the kept row.
        /// </summary>
        private static readonly string RESEED_CUSTOMERS_IDENT = "DBCC CHECKIDENT ('Customer', RESEED, 1)";

        private static readonly string DELETE_OPEN_ORDERS = "DELETE FROM PosOrder";
        private static readonly string RESEED_OPEN_ORDERS_IDENT = string.Format(_CHECK_RESEED_PATTERN, "PosOrder");

        private static readonly string DELETE_TAXES = "DELETE FROM Tax";
        private static readonly string RESEED_TAX_IDENT = string.Format(_CHECK_RESEED_PATTERN, "Tax");

        private static readonly string DELETE_PROMOTIONS = "DELETE FROM Promotion";
        private static readonly string RESEED_PROMOTIONS_IDENT = string.Format(_CHECK_RESEED_PATTERN, "Promotion");

        private static readonly string DELETE_PRODUCTS = "DELETE FROM Product";
        private static readonly string RESEED_PRODUCTS_IDENT = string.Format(_CHECK_RESEED_PATTERN, "Product");

        private static readonly string DELETE_PRODUCT_GROUPS = "DELETE FROM ProductGroup";
        private static readonly string RESEED_PRODUCT_GROUPS_IDENT = string.Format(_CHECK_RESEED_PATTERN, "ProductGroup");

        private static readonly string DELETE_COUNTERS = "DELETE FROM Counter";

        private static readonly string DELETE_ZREPORT = "DELETE FROM ZReport";
        private static readonly string RESEED_ZREPORT_IDENT = string.Format(_CHECK_RESEED_PATTERN, "ZReport");

        private static readonly string DELETE_STARTING_CASH = "DELETE FROM StartingCash";
        private static readonly string RESEED_STARTING_CASH_IDENT = string.Format(_CHECK_RESEED_PATTERN, "StartingCash");

        private static readonly string DELETE_STOCK = "DELETE FROM Stock";
        private static readonly string RESEED_STOCK_IDENT = string.Format(_CHECK_RESEED_PATTERN, "Stock");

        private static readonly string DELETE_POS_VOID = "DELETE FROM PosVoid";
        private static readonly string RESEED_POS_VOID_IDENT = string.Format(_CHECK_RESEED_PATTERN, "PosVoid");

        private static readonly string RESEED_PAYMENT_IDENT = string.Format(_CHECK_RESEED_PATTERN, "Payment");

        /// <summary>
        /// BACKUP resolves the disk path on the database server's machine, not on the client's.
        /// </summary>
        private static readonly string BACKUP_COMMAND = "BACKUP DATABASE @Database TO DISK = @Path";

        /// <summary>
        /// Reads the instance's BackupDirectory registry value through xp_instance_regread and
        /// returns it as a one-row, one-column result. The variable is NVARCHAR(100), so that is
        /// the longest path it can carry.
        /// </summary>
        private static readonly string GET_DEFAULT_BACKUP_LOCATION = @" DECLARE @BackupDirectory NVARCHAR(100)   
                                                                        EXEC master..xp_instance_regread @rootkey = 'HKEY_LOCAL_MACHINE',  
                                                                            @key = 'Software\Microsoft\MSSQLServer\MSSQLServer',  
                                                                            @value_name = 'BackupDirectory', @BackupDirectory = @BackupDirectory OUTPUT;  
                                                                        SELECT @BackupDirectory";


        /// <summary>
        /// Checks that the backup on the file is complete and readable, without restoring it.
        /// </summary>
        private static readonly string VERIFY_BACKUP = "RESTORE VERIFYONLY FROM DISK = @Path";

        public void Backup(string path)
        {
            // The database name is read from the configuration at call time, and the verify step
            // below runs only after this statement returns.
            Execute(BACKUP_COMMAND, new[] {
                new QueryParameter("Database", Configuration<Config>.Instance.Database),
                new QueryParameter("Path", path)
            });

            Execute(VERIFY_BACKUP, QueryParameter.Single("Path", path));
        }

        /// <summary>
        /// Gives the server's default backup folder, for example as a base for the path passed to
        /// Backup.
        /// </summary>
        public string GetDefaultBackupPath()
        {
            return Get<string>(GET_DEFAULT_BACKUP_LOCATION);
        }

        /// <summary>
        /// Example: ResetDatabase(false, true) empties documents, reports, stock and counters,
        /// keeps products and taxes, and leaves only customer 1.
        /// </summary>
        public void ResetDatabase(bool resetProducts, bool resetCustomers)
        {
            using (Connector connector = new Connector())
            {
                using (SqlConnection connection = new SqlConnection(Connector.ConnectionString))
                {
                    connection.Open();

                    // Every statement receives this transaction, so the reset either commits as a
                    // whole or leaves the database unchanged.
                    using (var transaction = connection.BeginTransaction())
                    {
                        try
                        {
                            // Documents
                            connector.Execute(DELETE_DOCUMENTS, null, transaction);
                            connector.Execute(RESEED_DOCUMENTS_IDENT, null, transaction);

                            connector.Execute(RESEED_DOCUMENT_ITEMS_IDENT, null, transaction);

                            connector.Execute(RESEED_PAYMENT_IDENT, null, transaction);

                            // Customers
                            if (resetCustomers)
                            {
                                connector.Execute(DELETE_CUSTOMERS, null, transaction);
                                connector.Execute(RESEED_CUSTOMERS_IDENT, null, transaction);
                            }

                            // Products
                            if (resetProducts)
                            {
                                // If any statement fails, for instance a delete blocked by a
                                // constraint, the catch below rolls back everything done so far,
                                // including the document deletes.
                                connector.Execute(DELETE_OPEN_ORDERS, null, transaction);
                                connector.Execute(RESEED_OPEN_ORDERS_IDENT, null, transaction);

                                connector.Execute(DELETE_PROMOTIONS, null, transaction);
                                connector.Execute(RESEED_PROMOTIONS_IDENT, null, transaction);

                                connector.Execute(DELETE_PRODUCTS, null, transaction);
                                connector.Execute(RESEED_PRODUCTS_IDENT, null, transaction);

                                connector.Execute(DELETE_PRODUCT_GROUPS, null, transaction);
                                connector.Execute(RESEED_PRODUCT_GROUPS_IDENT, null, transaction);

                                connector.Execute(DELETE_TAXES, null, transaction);
                                connector.Execute(RESEED_TAX_IDENT, null, transaction);
                            }

                            connector.Execute(DELETE_ZREPORT, null, transaction);
                            connector.Execute(RESEED_ZREPORT_IDENT, null, transaction);

                            connector.Execute(DELETE_STARTING_CASH, null, transaction);
                            connector.Execute(RESEED_STARTING_CASH_IDENT, null, transaction);

                            connector.Execute(DELETE_STOCK, null, transaction);
                            connector.Execute(RESEED_STOCK_IDENT, null, transaction);

                            connector.Execute(DELETE_POS_VOID, null, transaction);
                            connector.Execute(RESEED_POS_VOID_IDENT, null, transaction);

                            // Counters
                            connector.Execute(DELETE_COUNTERS, null, transaction);

                            transaction.Commit();
                        }
                        catch
                        {
                            // A failing rollback is swallowed so that the rethrow reports the
                            // original error rather than the rollback's.
                            try
                            {
                                transaction.Rollback();
                            }
                            catch { }

                            // throw; passes the original exception and its stack trace to the
                            // caller.
                            throw;
                        }
                    }
                }
            }
        }
    }
}
