/*
 * Handles void reasons and voided order items by delegating to the voided-items repository. Query
 * results are copied into lists, so callers get a materialized collection rather than a deferred
 * sequence.
 */
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Persistence;
using System.Collections.Generic;
using System.Linq;

namespace Brinevex.Pos.Facade.Services.Impl
{
    public class VoidService : IVoidService
    {
        private readonly IVoidedItemsRepository repository;

        public VoidService(IVoidedItemsRepository repository)
        {
            this.repository = repository;
        }

        public List<VoidReason> GetVoidReasons()
        {
            return repository.GetVoidReasons().ToList();
        }

        public List<string> GetVoidReasonsNames()
        {
            return repository.GetVoidReasonsNames().ToList();
        }

        /// <summary>
        /// The current reasons are saved first, then each removed reason is deleted by id with one
        /// repository call per deletion. An empty deleted list deletes nothing.
        /// </summary>
        public void Save(List<VoidReason> reasons, List<VoidReason> deleted)
        {
            repository.Save(reasons);

            foreach (var reason in deleted)
            {
                repository.Delete(reason.Id);
            }
        }

        public void StoreVoidedItem(OrderItem item, Order order)
        {
            repository.SaveVoidedItem(item, order);
        }
    }
}
