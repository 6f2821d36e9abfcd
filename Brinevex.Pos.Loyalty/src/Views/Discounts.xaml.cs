using Brinevex.Common.Text;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Pos.Management.Customers;
using System.Windows.Controls;
using System.Windows.Input;

namespace Brinevex.Pos.Loyalty.Views
{
    /// <summary>
    /// The customer editor's discounts tab: a group or product of the loaded catalog, double
    /// clicked, gets a row whose value is edited; the rows reach the customer before it is saved.
    /// </summary>
    public partial class Discounts : UserControl, ICustomerPlugin
    {
        public Discounts()
        {
            InitializeComponent();

            lbGroups.ItemsSource = Singleton<ProductFacade>.Instance.ProductGroups.Values;
            lbProducts.ItemsSource = Singleton<ProductFacade>.Instance.ProductList;
        }

        public Customer Customer
        {
            get => viewModel.Customer;
            set => viewModel.Customer = value;
        }

        public int DisplayIndex => 2;

        public string DisplayName => TranslationService.GetTranslation("Management.Customers.Customer.Loyalty.Discounts");

        public void Initialize()
        {
        }

        public void OnBeforeSave()
        {
            viewModel.ApplyDiscounts();
        }

        public bool Save()
        {
            return true;
        }

        private void OnItemDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (((ListBox)sender).SelectedItem is PosItem item)
            {
                viewModel.AddItem.Execute(item);
            }
        }
    }
}
