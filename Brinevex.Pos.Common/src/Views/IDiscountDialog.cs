using Brinevex.Pos.Common.Events;
using System;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Core;

namespace Brinevex.Pos.Common.Views
{
    /// <summary>
    /// Represents discount modal dialog.
    /// </summary>
    public interface IDiscountDialog : ITopDialog
    {
        /// <summary>
        /// Gets or sets item that the discount is applied to.
        /// </summary>
        OrderItem SelectedItem { get; set; }

        /// <summary>
        /// Gets or sets the order that the discount is applied to. 
        /// The dialog will use <see cref="Order.Discount"/> if <see cref="SelectedItem"/> is <see langword="null"/>.
        /// </summary>
        Order Order { get; set; }

        /// <summary>
        /// Occurs when the discount is applied to the item or order total.
        /// </summary>
        event EventHandler<DiscountEventArgs> DiscountApplied;
    }
}
