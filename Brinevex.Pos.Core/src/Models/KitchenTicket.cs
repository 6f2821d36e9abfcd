/*
 * Holds the order items for a kitchen ticket, with an optional printer, order number and service
 * type; the constructors chain to fill in the first three.
 */
using System.Collections.Generic;

namespace Brinevex.Pos.Core.Models
{
    public class KitchenTicket
    {
        public KitchenTicket(IEnumerable<OrderItem> items)
        {
            Items = items;
        }

        public KitchenTicket(IEnumerable<OrderItem> items, IPrinter printer) : this(items)
        {
            Printer = printer;
        }

        /// <summary>
        /// Chains through both shorter overloads, and any property not passed stays null.
        /// </summary>
        public KitchenTicket(IEnumerable<OrderItem> items, IPrinter printer, string orderNumber) : this(items, printer)
        {
            OrderNumber = orderNumber;
        }

        public string OrderNumber { get; set; }

        /// <summary>
        /// No constructor sets this, so it starts as None.
        /// </summary>
        public ServiceType ServiceType { get; set; }

        public IEnumerable<OrderItem> Items { get; set; }

        public IPrinter Printer { get; set; }
    }

    public enum ServiceType
    {
        None = 0,
        DineIn = 1,
        Takeaway = 2
    }
}
