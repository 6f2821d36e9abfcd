/*
 * Describes one order change: the action taken and the affected order items, with the item list
 * created on demand.
 */
using Brinevex.Pos.Core.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brinevex.Pos.Core.Events
{
    public class OrderChangedPayload
    {
        public OrderChangedPayload(OrderChangeAction action)
        {
            this.Action = action;
        }

        public OrderChangeAction Action { get; set; }

        private List<OrderItem> _items;

        public List<OrderItem> Items
        {
            get
            {

                // Creates the list on first read, so callers can add items without a null check;
                // assigning null makes the next read create a new empty list.
                if (_items == null)
                {
                    _items = new List<OrderItem>();
                }
                return _items;
            }
            set { _items = value; }
        }

        public bool HasItems
        {
            get
            {
                // Reads the field rather than Items, so asking creates no list; both null and
                // empty give false.
                if (_items == null)
                {
                    return false;
                }

                return _items.Any();
            }
        }
    }
}
