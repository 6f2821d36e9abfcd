/*
 * Reads and writes maximum retail prices by passing each call unchanged to the repository given in
 * the constructor. The results and return values are the repository's own.
 */
using Brinevex.Pos.Mrp.Models;
using Brinevex.Pos.Mrp.Persistence;
using System.Collections.Generic;

namespace Brinevex.Pos.Mrp.Services.Impl
{
    /// <summary>
    /// The maximum retail prices kept by the storage module's repository.
    /// </summary>
    public class MrpService : IMrpService
    {
        private readonly IMrpRepository repository;

        /// <summary>
        /// The repository is supplied by the caller and is kept for the service's lifetime.
        /// </summary>
        public MrpService(IMrpRepository repository)
        {
            this.repository = repository;
        }

        public bool Save(object productId, decimal price) => repository.Save(productId, price);

        public decimal GetMaximumRetailPrice(object productId) => repository.GetMaximumRetailPrice(productId);

        public IEnumerable<ProductMaximumRetailPrice> GetMaximumRetailPrices() => repository.GetMaximumRetailPrices();

        public IEnumerable<ProductMaximumRetailPrice> GetMaximumRetailPrices(object documentId) => repository.GetMaximumRetailPrices(documentId);
    }
}
