/*
 * Clears transactional data, and optionally customer and product data, from the local SQLite
 * database, then compacts the file. ResetDatabase builds one ordered command list. Documents,
 * voids and the payment sequence always come first, customer and product tables follow only when
 * their flags are set, and Z reports, stock, starting cash and counters always come last. The list
 * runs in one Execute call, then VACUUM runs on its own.
 */
using Brinevex.Data.SQLite;
using System.Collections.Generic;

namespace Brinevex.Storage.Local.Data
{
    public class SystemRepository : Repository
    {
        static readonly string DELETE_DOCUMENTS = "DELETE FROM Document";
        /// <summary>
        /// SQLITE_SEQUENCE holds the highest AUTOINCREMENT value per table. Deleting a table's
        /// entry lets the next insert start again from the largest remaining id plus one, which is
        /// 1 for an emptied table.
        /// </summary>
        static readonly string DELETE_DOCUMENTS_SEQUENCE = "DELETE FROM SQLITE_SEQUENCE WHERE NAME='Document'";
        static readonly string DELETE_DOCUMENT_ITEMS_SEQUENCE = "DELETE FROM SQLITE_SEQUENCE WHERE NAME='DocumentItem'";
        /// <summary>
        /// The customer with Id 1 survives every reset. Its sequence entry is still removed, so the
        /// next new customer gets Id 2, because SQLite also checks the largest existing id.
        /// </summary>
        static readonly string DELETE_CUSTOMERS = "DELETE FROM Customer WHERE Id > 1";
        static readonly string DELETE_CUSTOMERS_SEQUENCE = "DELETE FROM SQLITE_SEQUENCE WHERE NAME='Customer'";
        static readonly string DELETE_OPEN_ORDERS = "DELETE FROM PosOrder";
        static readonly string DELETE_OPEN_ORDERS_SEQUENCE = "DELETE FROM SQLITE_SEQUENCE WHERE NAME='PosOrder'";
        static readonly string DELETE_PROMOTIONS = "DELETE FROM Promotion";
        static readonly string DELETE_PROMOTIONS_SEQUENCE = "DELETE FROM SQLITE_SEQUENCE WHERE NAME='Promotion'";
        static readonly string DELETE_PRODUCTS = "DELETE FROM Product";
        static readonly string DELETE_PRODUCTS_SEQUENCE = "DELETE FROM SQLITE_SEQUENCE WHERE NAME='Product'";
        static readonly string DELETE_PRODUCT_GROUPS = "DELETE FROM ProductGroup";
        static readonly string DELETE_PRODUCT_GROUPS_SEQUENCE = "DELETE FROM SQLITE_SEQUENCE WHERE NAME='ProductGroup'";
        static readonly string DELETE_COUNTERS = "DELETE FROM Counter";
        static readonly string DELETE_ZREPORT = "DELETE FROM ZReport";
        static readonly string DELETE_ZREPORT_SEQUENCE = "DELETE FROM SQLITE_SEQUENCE WHERE NAME='ZReport'";
        static readonly string DELETE_CASH_IN_RECORDS = "DELETE FROM StartingCash";
        static readonly string DELETE_CASH_IN_RECORDS_SEQUENCE = "DELETE FROM SQLITE_SEQUENCE WHERE NAME='StartingCash'";
        static readonly string DELETE_STOCK = "DELETE FROM Stock";
        static readonly string DELETE_STOCK_SEQUENCE = "DELETE FROM SQLITE_SEQUENCE WHERE NAME='Stock'";
        static readonly string DELETE_TAXES = "DELETE FROM Tax";
        static readonly string DELETE_TAX_SEQUENCE = "DELETE FROM SQLITE_SEQUENCE WHERE NAME='Tax'";

        static readonly string DELETE_POS_VOID = "DELETE FROM PosVoid";
        static readonly string DELETE_POS_VOID_SEQUENCE = "DELETE FROM SQLITE_SEQUENCE WHERE NAME='PosVoid'";

        static readonly string DELETE_PAYMENT_SEQUENCE = "DELETE FROM SQLITE_SEQUENCE WHERE NAME='Payment'";

        /// <summary>
        /// Seeds a single Z report numbered 0 whose document bounds are both 0, so the ZReport
        /// table is not empty after a reset.
        /// </summary>
        static readonly string INSERT_DEFAULT_ZREPORT = "INSERT INTO ZReport (Number, FromDocumentId, ToDocumentId) VALUES (0, 0, 0);";
        static readonly string VAKUUM = "VACUUM";

        public void ResetDatabase(bool products, bool customers)
        {
            // These commands run on every reset, whatever the flags.
            var commands = new List<PreparedCommand>(new[]
            {
                new PreparedCommand(DELETE_DOCUMENTS),
                new PreparedCommand(DELETE_DOCUMENTS_SEQUENCE),
                new PreparedCommand(DELETE_DOCUMENT_ITEMS_SEQUENCE),

                new PreparedCommand(DELETE_POS_VOID),
                new PreparedCommand(DELETE_POS_VOID_SEQUENCE),

                new PreparedCommand(DELETE_PAYMENT_SEQUENCE)
            });

            if (customers)
            {
                commands.AddRange(new[]
                {
                    new PreparedCommand(DELETE_CUSTOMERS),
                    new PreparedCommand(DELETE_CUSTOMERS_SEQUENCE)
                });
            }

            // The products flag also empties PosOrder, Promotion, ProductGroup and Tax along with
            // Product.
            if (products)
            {
                commands.AddRange(new[]
                {
                    new PreparedCommand(DELETE_OPEN_ORDERS),
                    new PreparedCommand(DELETE_OPEN_ORDERS_SEQUENCE),
                    new PreparedCommand(DELETE_PROMOTIONS),
                    new PreparedCommand(DELETE_PROMOTIONS_SEQUENCE),
                    new PreparedCommand(DELETE_PRODUCTS),
                    new PreparedCommand(DELETE_PRODUCTS_SEQUENCE),
                    new PreparedCommand(DELETE_PRODUCT_GROUPS),
                    new PreparedCommand(DELETE_PRODUCT_GROUPS_SEQUENCE),
                    new PreparedCommand(DELETE_TAXES),
                    new PreparedCommand(DELETE_TAX_SEQUENCE),
                });
            }

            // These run last in every reset. The ZReport delete must stay ahead of
            // INSERT_DEFAULT_ZREPORT, or the seeded row would be removed too. Counter is emptied
            // without a sequence reset.
            commands.AddRange(new[]
            {
                    new PreparedCommand(DELETE_ZREPORT),
                    new PreparedCommand(DELETE_ZREPORT_SEQUENCE),
                    new PreparedCommand(INSERT_DEFAULT_ZREPORT),
                    new PreparedCommand(DELETE_STOCK),
                    new PreparedCommand(DELETE_STOCK_SEQUENCE),
                    new PreparedCommand(DELETE_CASH_IN_RECORDS),
                    new PreparedCommand(DELETE_CASH_IN_RECORDS_SEQUENCE),
                    new PreparedCommand(DELETE_COUNTERS)
            });

            // VACUUM is issued only after all deletes have run, so it reclaims the pages they
            // freed. SQLite also refuses VACUUM inside an open transaction.
            Execute(commands);

            // Shrink database (clean database from empty pages, free space)
            ExecuteVakuum();
        }

        /// <summary>
        /// VACUUM rebuilds the whole database file, so its cost grows with the database size.
        /// </summary>
        internal void ExecuteVakuum()
        {
            Execute(VAKUUM);
        }
    }
}
