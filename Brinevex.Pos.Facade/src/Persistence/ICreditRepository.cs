using Brinevex.Pos.Core.Models;
using System.Collections.Generic;

namespace Brinevex.Pos.Facade.Persistence
{
    /// <summary>
    /// Stores customers' open credit and the payments made against it.
    /// </summary>
    public interface ICreditRepository
    {
        decimal GetBalance(Customer customer);

        IEnumerable<Document> GetUnpaidDocuments(Customer customer);

        /// <summary>
        /// Saves the changed payments and paid status of the documents in one go.
        /// </summary>
        void UpdateBalance(User user, List<Document> documents);
    }
}
