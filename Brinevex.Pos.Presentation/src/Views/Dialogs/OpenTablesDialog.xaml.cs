/*
 * A backdrop-closable modal dialog that lists OrderTotal rows. Items reads and writes the
 * ItemsSource of the orders list.
 */
using Brinevex.Pos.Common.Views;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using System.Collections.Generic;

namespace Brinevex.Pos.Presentation.Views.Dialogs
{
    /// <summary>
    /// Lists the orders still open, with their user, customer and total.
    /// </summary>
    [MapType(typeof(IOpenTablesDialog))]
    public partial class OpenTablesDialog : ModalDialog, IOpenTablesDialog
    {
        public OpenTablesDialog()
        {
            InitializeComponent();
        }

        public override bool AllowBackdrop => true;

        public IEnumerable<OrderTotal> Items
        {
            // The cast gives null when no source has been set.
            get => (IEnumerable<OrderTotal>)orders.ItemsSource;
            set => orders.ItemsSource = value;
        }
    }
}
