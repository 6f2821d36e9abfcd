/*
 * Extension methods that insert a Tax or a VATRate through a connector and connection chosen by
 * the caller, copy the new row key onto the object and report success when that key is positive.
 */
using Brinevex.Data.SQLite;
using Brinevex.Pos.Core.Models;
using System.Data.SQLite;

namespace Brinevex.Storage.Local.Data
{
    internal static class TaxRateHelper
    {
        private readonly static string INSERT = "INSERT INTO Tax (Code, Name, Rate, IsFixed, IsTaxOnTotal, IsEnabled) VALUES (:Code, :Name, :Rate, :IsFixed, :IsTaxOnTotal, :IsEnabled)";

        internal static bool Insert(this Tax tax, Connector connector, SQLiteConnection connection)
        {
            long lastInsertRowId = 0;

            connector.Execute(INSERT, new[] {
                new SQLiteQueryParameter("Code", tax.Code),
                new SQLiteQueryParameter("Name", tax.Name),
                new SQLiteQueryParameter("Rate", tax.Rate), 
                new SQLiteQueryParameter("IsFixed", tax.IsFixed),
                new SQLiteQueryParameter("IsTaxOnTotal", tax.IsTaxOnTotal),
                new SQLiteQueryParameter("IsEnabled", tax.IsEnabled) },
                connection, out lastInsertRowId);

            // The key is assigned even when it is not positive. For example, if Execute reports 0,
            // Id becomes 0 and the method returns false.
            tax.Id = lastInsertRowId;

            // Unlike the other Insert methods, this one ignores Execute's return value and judges
            // success only by the key.
            return lastInsertRowId > 0;
        }

        private readonly static string INSERT_VAT_RATE = "INSERT INTO VATRate (Code, Name, Rate) VALUES (:Code, :Name, :Rate)";

        /// <summary>
        /// Inserts a VAT rate into the table that <see cref="VATRateRepository"/> reads and sets its
        /// Uid.
        /// </summary>
        internal static bool Insert(this VATRate rate, Connector connector, SQLiteConnection connection)
        {
            connector.Execute(INSERT_VAT_RATE, new[] {
                new SQLiteQueryParameter("Code", rate.Code),
                new SQLiteQueryParameter("Name", rate.Name),
                new SQLiteQueryParameter("Rate", rate.Rate) },
                connection, out long lastInsertRowId);

            // The key is written to Uid, not Id, and as with Tax it is assigned even when zero.
            rate.Uid = lastInsertRowId;

            return lastInsertRowId > 0;
        }
    }
}
