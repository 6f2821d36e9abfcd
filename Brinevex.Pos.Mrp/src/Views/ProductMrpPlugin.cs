/*
 * The maximum retail price tab for the product editor. Product, Save and the display name go
 * through to the view model declared in XAML. Initialize does nothing.
 */
using Brinevex.Common.Text;
using Brinevex.Modularity;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using System.Windows.Controls;

namespace Brinevex.Pos.Mrp.Views
{
    /// <summary>
    /// The product editor's tab of the maximum retail price.
    /// </summary>
    [MinVersion(Constants.MIN_VERSION)]
    [ModuleDependency("Brinevex.Pos.Management.Products")]
    public partial class ProductMrpPlugin : UserControl, IProductPlugin
    {
        /// <summary>
        /// Both the getter and the setter use the view model, so the product lives only there.
        /// </summary>
        public Product Product { get => viewModel.Product; set => viewModel.Product = value; }

        public string DisplayName { get; }

        public int DisplayIndex => 2;

        public ProductMrpPlugin()
        {
            InitializeComponent();

            // The tab caption is translated once, when the control is created.
            DisplayName = TranslationService.GetTranslation("Mrp.Product.MaximumRetailPrice");
        }

        public void Initialize()
        {
        }

        public bool Save()
        {
            // Returns the view model's result unchanged.
            return viewModel.Save();
        }
    }
}
