/*
 * Modal dialog listing a user's order totals. On first load it fetches totals for UserId from
 * OrderFacade into the list. Selecting an order raises OrderSelected with the chosen OrderTotal
 * and then sets DialogResult to true.
 */
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Pos.Presentation.Views.Dialogs;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Brinevex.Pos.Presentation.Views.Transfer
{
    /// <summary>
    /// Interaction logic for ExistingOrders.xaml
    /// </summary>
    public partial class ExistingOrders : ModalDialog
    {
        object _userId;

        public event EventHandler<OrderTotalEventArgs> OrderSelected;

        public override bool AllowBackdrop => true;

        public object UserId
        {
            // Falls back to the signed-in session user's Id when none was given; it is read when
            // the dialog loads.
            get => this._userId ?? Session.Get<User>().Id;
            set => this._userId = value;
        }

        public ExistingOrders()
        {
            InitializeComponent();

            this.Loaded += OnLoaded;
        }

        public ExistingOrders(object userId) : this()
        {
            this.UserId = userId;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Detached on first use, so a later Loaded does not fetch the list again.
            this.Loaded -= OnLoaded;

            lstOrders.ItemsSource = Singleton<OrderFacade>.Instance.GetOrdersTotals(UserId);
        }

        private void Close(object sender, RoutedEventArgs e)
        {
            base.Close();
        }

        private void SelectOrder(object sender, RoutedEventArgs e)
        {
            // Raised before DialogResult is set, so handlers get the selected item while the
            // dialog is still open.
            this.OrderSelected?.Invoke(this, new OrderTotalEventArgs((OrderTotal)lstOrders.SelectedItem));

            this.DialogResult = true;
        }
    }
}
