/*
 * Reads and updates the MaximumRetailPrice column of Product. It can fetch one product's price,
 * every product's price, or the prices of the products on one document. The two list queries
 * return Id and then price, so the shared row mapper can read both by position.
 */
using Brinevex.Data;
using Brinevex.Pos.Mrp.Models;
using Brinevex.Pos.Mrp.Persistence;
using Brinevex.Pos.Mrp.Pro.Data.RowMappers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brinevex.Pos.Mrp.Pro.Data
{
    public class MrpRepository : Repository, IMrpRepository
    {
        static string SAVE_PRICE = "UPDATE Product SET MaximumRetailPrice=@MaximumRetailPrice WHERE Id=@Id";

        static string SELECT_PRICE = "SELECT MaximumRetailPrice FROM Product WHERE Id=@Id";

        /// <summary>
        /// DISTINCT returns a single row for a product that appears on several items of the same
        /// document.
        /// </summary>
        static string SELECT_MRP_BY_DOCUMENT_ID = "SELECT DISTINCT P.Id, P.MaximumRetailPrice FROM DocumentItem I INNER JOIN Product P ON I.ProductId = P.Id WHERE I.DocumentId = @Id";
        
        static string SELECT_ALL_PRICES = "SELECT P.Id, P.MaximumRetailPrice FROM Product P";

        static readonly ProductMaximumRetailPriceRowMapper mapper = new ProductMaximumRetailPriceRowMapper();

        public decimal GetMaximumRetailPrice(object productId)
        {
            return Get<decimal>(SELECT_PRICE, QueryParameter.Single("Id", productId));
        }

        public IEnumerable<ProductMaximumRetailPrice> GetMaximumRetailPrices()
        {
            return GetList(SELECT_ALL_PRICES, mapper);
        }

        public IEnumerable<ProductMaximumRetailPrice> GetMaximumRetailPrices(object documentId)
        {
            return GetList(SELECT_MRP_BY_DOCUMENT_ID, QueryParameter.Single("Id", documentId), mapper);
        }

        public bool Save(object productId, decimal price)
        {
            // Save reports success when Execute returns a value above zero. The Id and price are
            // passed as named parameters that match @Id and @MaximumRetailPrice.
            return Execute(SAVE_PRICE, new QueryParameter[] { new QueryParameter("Id", productId), new QueryParameter("MaximumRetailPrice", price) }) > 0;
        }

    }
}
