/*
 * Shows a modal list of products wrapped for cost editing and, on save, raises ChangeCostPrice
 * with the products the user ticked, then closes with a positive dialog result. The dialog is its
 * own data context, so the XAML binds straight to Products and to the warning flag read from
 * configuration.
 */
using Brinevex.Pos.Management.Documents.Events;
using Brinevex.Pos.Management.Documents.ViewModels;
using Brinevex.Pos.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using vm = Brinevex.Pos.Management.Documents.ViewModels;
using Brinevex.Pos.Presentation.Views.Dialogs;
using Brinevex.Pos.Core.Models;

namespace Brinevex.Pos.Management.Documents.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for ChangeCostPriceDialog.xaml
    /// </summary>
    public partial class ChangeCostPriceDialog : ModalDialog
    {
        public ChangeCostPriceDialog(List<Product> products)
        {
            InitializeComponent();

            this.Products = products.Select(x => new vm.ProductCostViewModel(x)).ToList();

            this.DataContext = this;
        }

        public List<vm.ProductCostViewModel> Products { get; }

        public event EventHandler<ChangeCostPriceEvent> ChangeCostPrice;

        public override bool AllowBackdrop => false;

        private void Save(object sender, RoutedEventArgs e)
        {
            if (ChangeCostPrice != null)
            {
                // The selected products go out as a deferred LINQ query, and this code does not
                // materialize it before raising the event.
                ChangeCostPrice(this, new ChangeCostPriceEvent(this.Products.Where(x => x.IsSelected).Select(x => x.Product)));
            }

            this.DialogResult = true;
            this.Close();
        }

        private void CancelPriceChange(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        public bool IsSalePriceChangeWarningVisible
        {
            get
            {
                // Read from configuration on every get, not cached.
                return Configuration<Config>.Instance.UpdateSalePriceOnCostPriceChange;
            }
        }
    }
}
