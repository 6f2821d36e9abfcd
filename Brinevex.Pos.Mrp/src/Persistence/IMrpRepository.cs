/*
 * Storage contract for per-product maximum retail prices: save one, read one, read all, or read
 * those tied to one document.
 */
using Brinevex.Pos.Mrp.Models;
using System.Collections.Generic;

namespace Brinevex.Pos.Mrp.Persistence
{
    public interface IMrpRepository
    {
        bool Save(object productId, decimal price);

        decimal GetMaximumRetailPrice(object productId);

        IEnumerable<ProductMaximumRetailPrice> GetMaximumRetailPrices();

        IEnumerable<ProductMaximumRetailPrice> GetMaximumRetailPrices(object documentId);
    }
}
