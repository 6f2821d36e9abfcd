/*
 * User control for editing one product's prices across price lists. The Save command calls the
 * view model's Save and then raises PricesChanged with the ItemExtended of each changed item.
 * Failures are logged and shown as an error notification. Close raises PricesChanged with no items
 * and a true flag. The data grid's current row is copied to the view model's SelectedItem.
 */
namespace Brinevex.Pos.PriceLists.Management.Views
{
    using Brinevex.Common.Logging;
    using Brinevex.Pos.Core;
    using Brinevex.Pos.PriceLists.Management.ViewModels;
    using Brinevex.Pos.PriceLists.Models;
    using System;
    using System.Linq;
    using System.Windows.Controls;
    using System.Windows.Input;

    public partial class ProductPricesView : System.Windows.Controls.UserControl
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger<ProductPricesView>();

        public ProductPricesView(Core.Models.Product product)
        {
            InitializeComponent();

            this.viewModel.Product = product;

            // Binds ApplicationCommands.Save to OnSave within this control.
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Save, OnSave));
            this.Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Loaded -= OnLoaded;

            // The grid's focus is queued at Input priority.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.dgPrices.Focus();
            }), System.Windows.Threading.DispatcherPriority.Input);
        }

        private void OnSave(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                this.viewModel.Save();

                // Raised only after Save returns; if it throws, no event is raised.
                this.PricesChanged?.Invoke(this, new PricesChangedEventArgs(this.viewModel.ChangedItems.Select(x => x.ItemExtended)));
            }
            catch (Exception ex)
            {
                logger.Error(ex);

                this.viewModel.ShowNotification(ex.Message, NotificationMessageType.Error);
            }
        }

        private void OnClose(object sender, System.Windows.RoutedEventArgs e)
        {
            this.PricesChanged?.Invoke(this, new PricesChangedEventArgs(null, true));
        }

        public event EventHandler<PricesChangedEventArgs> PricesChanged;

        private void OnCurrentCellChanged(object sender, EventArgs e)
        {
            // CurrentCell.Item is UnsetValue when no cell is current, and the previous selection
            // is then kept.
            if (((DataGrid)sender).CurrentCell.Item != System.Windows.DependencyProperty.UnsetValue)
            {
                // The as cast yields null when the row is not a PriceListItemExtendedViewModel.
                this.viewModel.SelectedItem = ((DataGrid)sender).CurrentCell.Item as PriceListItemExtendedViewModel;
            }
        }
    }
}
