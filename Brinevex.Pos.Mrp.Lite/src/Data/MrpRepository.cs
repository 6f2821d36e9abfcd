/*
 * Reads and writes the MaximumRetailPrice column of the SQLite Product table through the
 * Repository base class helpers. A single-product lookup returns a scalar decimal. The list
 * queries turn each row into a ProductMaximumRetailPrice through one shared row mapper. All SQL
 * uses named :Id and :MaximumRetailPrice parameters bound by SQLiteQueryParameter.
 */
using Brinevex.Data.SQLite;
using Brinevex.Pos.Mrp.Lite.Data.RowMappers;
using Brinevex.Pos.Mrp.Models;
using Brinevex.Pos.Mrp.Persistence;
using System.Collections.Generic;

namespace Brinevex.Pos.Mrp.Lite.Data
{
    public class MrpRepository : Repository, IMrpRepository
    {
        private static string SAVE_PRICE = "UPDATE Product SET MaximumRetailPrice=:MaximumRetailPrice WHERE Id=:Id";
        private static string SELECT_PRICE = "SELECT MaximumRetailPrice FROM Product WHERE Id=:Id";
        /// <summary>
        /// DISTINCT lists each product once, even when it appears on several items of the same
        /// document.
        /// </summary>
        private static string SELECT_MRP_BY_DOCUMENT_ID = "SELECT DISTINCT P.Id, P.MaximumRetailPrice FROM DocumentItem I INNER JOIN Product P ON I.ProductId = P.Id WHERE I.DocumentId = :Id";
        private static string SELECT_ALL_PRICES = "SELECT P.Id, P.MaximumRetailPrice FROM Product P";
        private static readonly ProductMaximumRetailPriceRowMapper mapper = new ProductMaximumRetailPriceRowMapper();

        public decimal GetMaximumRetailPrice(object productId)
        {
            return Get<decimal>(SELECT_PRICE, SQLiteQueryParameter.Single("Id", productId));
        }

        public IEnumerable<ProductMaximumRetailPrice> GetMaximumRetailPrices()
        {
            return GetList(SELECT_ALL_PRICES, mapper);
        }

        public IEnumerable<ProductMaximumRetailPrice> GetMaximumRetailPrices(object documentId)
        {
            return GetList(SELECT_MRP_BY_DOCUMENT_ID, SQLiteQueryParameter.Single("Id", documentId), mapper);
        }

        public bool Save(object productId, decimal price)
        {
            // Returns true only when the UPDATE changed at least one row, so an unknown product id
            // gives false rather than inserting a new row.
            return base.Execute(SAVE_PRICE, new[]
            {
                new SQLiteQueryParameter("Id", productId),
                new SQLiteQueryParameter("MaximumRetailPrice", price)
            }) > 0;
        }
    }
}
