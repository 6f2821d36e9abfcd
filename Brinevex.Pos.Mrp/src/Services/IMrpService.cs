/*
 * Contract for saving and reading prices, used by receipt printing, CSV import and export, and the
 * product view model.
 */
using Brinevex.Pos.Mrp.Models;
using System.Collections.Generic;

namespace Brinevex.Pos.Mrp.Services
{
    public interface IMrpService
    {
        bool Save(object productId, decimal price);

        decimal GetMaximumRetailPrice(object productId);

        IEnumerable<ProductMaximumRetailPrice> GetMaximumRetailPrices();

        IEnumerable<ProductMaximumRetailPrice> GetMaximumRetailPrices(object documentId);
    }
}
