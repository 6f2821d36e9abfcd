using Brinevex.Pos.Common.Views;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using System.Windows;

namespace Brinevex.Pos.Presentation.Views.Dialogs
{
    /// <summary>
    /// Searches the products by name, code or barcode, with the details of the one chosen.
    /// </summary>
    [MapType(typeof(IProductSearchDialog))]
    public partial class ProductSearchDialog : ModalDialog, IProductSearchDialog
    {
        public ProductSearchDialog()
        {
            InitializeComponent();
        }

        public override bool AllowBackdrop => true;

        public Product SelectedProduct => search.SelectedProduct;

        private void OnOk(object sender, RoutedEventArgs e)
        {
            if (SelectedProduct != null)
            {
                DialogResult = true;
            }
        }
    }
}
