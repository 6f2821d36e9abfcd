using Brinevex.Pos.Core.Models;
using System;
using System.Collections.Generic;

namespace Brinevex.Pos.Facade.Services
{
    /// <summary>
    /// Records voided items and keeps the list of void reasons.
    /// </summary>
    public interface IVoidService
    {
        /// <summary>
        /// Records an item voided from an order.
        /// </summary>
        void StoreVoidedItem(OrderItem item, Order order);

        /// <summary>
        /// Gets void reasons names.
        /// </summary>
        /// <returns>Void reasons</returns>
        List<string> GetVoidReasonsNames();

        /// <summary>
        /// Returns all void reasons.
        /// </summary>
        /// <returns>Void reasons</returns>
        List<VoidReason> GetVoidReasons();

        /// <summary>
        /// Saves void reasons. Method deletes unused reasons items and inserts all new items.
        /// </summary>
        /// <param name="reasons">Void reasons.</param>
        void Save(List<VoidReason> reasons, List<VoidReason> deleted);
    }
}
