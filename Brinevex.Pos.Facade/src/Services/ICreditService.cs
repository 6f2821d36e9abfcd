using Brinevex.Pos.Core.Models;
using System.Collections.Generic;

namespace Brinevex.Pos.Facade.Services
{
    /// <summary>
    /// Customers' open credit and payments made against it.
    /// </summary>
    public interface ICreditService
    {
        decimal GetBalance(Customer customer);

        IEnumerable<Document> GetUnpaidDocuments(Customer customer);

        /// <summary>
        /// Spreads the payment over the documents' open payments, in the order given.
        /// </summary>
        CreditPaymentSummary UpdateBalance(Customer customer, Payment payment, List<Document> documents);
    }
}
