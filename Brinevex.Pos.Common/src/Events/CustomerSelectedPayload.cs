/*
 * Carries the order whose customer was set or cleared, for CustomerSelectedEvent's subscribers.
 */
using Brinevex.Pos.Core.Models;

namespace Brinevex.Pos.Common.Events
{
    public class CustomerSelectedPayload
    {
        public CustomerSelectedPayload(Order order)
        {
            Order = order;
        }

        public Order Order { get; }
    }
}
