/*
 * Print station tab for product group editing. It forwards the group it is given to a view model
 * and passes that view model's validation and saving results back to the host.
 */
using Brinevex.Common.Text;
using Brinevex.Modularity;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Print.Stations.Management.ViewModels;
using System.Windows.Controls;

namespace Brinevex.Pos.Print.Stations.Management.Views
{
    [MinVersion("1.40.1.0")]
    [ModuleDependency("Brinevex.Pos.Management.Products")]
    [ModuleDependency("Brinevex.Pos.Print.Stations")]
    public partial class ProductGroupPrintStationPlugin : UserControl, IProductGroupPlugin
    {
        /// <summary>
        /// Keeps no copy: reads and writes go straight to the view model.
        /// </summary>
        public ProductGroup ProductGroup { get => viewModel.ProductGroup; set => viewModel.ProductGroup = value; }

        public string DisplayName { get; }
        /// <summary>
        /// Never assigned, so it reads 0.
        /// </summary>
        public int DisplayIndex { get; }

        public ProductGroupPrintStationPlugin()
        {
            InitializeComponent();

            // Looked up once at construction, so the tab title keeps the translation current then.
            DisplayName = TranslationService.GetTranslation("Print.Stations");
        }

        public void Initialize()
        {
        }

        public bool Save()
        {
            return viewModel.Save();
        }

        public bool Validate(out string message)
        {
            return viewModel.Validate(out message);
        }
    }
}
