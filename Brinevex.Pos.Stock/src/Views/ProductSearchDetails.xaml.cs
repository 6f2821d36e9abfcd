/*
 * Shows the stock quantity of the Product bound as DataContext in the search details region. The
 * stock service is resolved once in the constructor. Each DataContext change re-reads the
 * quantity, and a context that is not a Product leaves the previous text in place.
 */
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Services;
using System.Windows;
using System.Windows.Controls;

namespace Brinevex.Pos.Stock.Views
{
    [Region("SearchProductDetails")]
    public partial class ProductSearchDetails : UserControl, IPlugin
    {
        private IStockService service;

        private Product Product { get { return DataContext as Product; } }

        public ProductSearchDetails()
        {
            InitializeComponent();

            service = BrinevexContainer.Resolve<IStockService>();

            this.DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (null != service && null != Product)
            {
                // Up to four decimals: 12.5 displays as 12.5, and 3.00001 rounds to 3.
                tbQuantity.Text = service.GetStockQuantity(Product.Uid, 1).ToString("0.####");
            }
        }

        public void Initialize()
        {
        }
    }
}
