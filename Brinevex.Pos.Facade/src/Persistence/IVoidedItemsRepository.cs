using Brinevex.Pos.Core.Models;
using System.Collections.Generic;

namespace Brinevex.Pos.Facade.Persistence
{
    /// <summary>
    /// Stores voided order items and the void reasons.
    /// </summary>
    public interface IVoidedItemsRepository
    {
        IEnumerable<VoidReason> GetVoidReasons();

        IEnumerable<string> GetVoidReasonsNames();

        void Save(List<VoidReason> reasons);

        void Delete(object id);

        void SaveVoidedItem(OrderItem item, Order order);
    }
}
