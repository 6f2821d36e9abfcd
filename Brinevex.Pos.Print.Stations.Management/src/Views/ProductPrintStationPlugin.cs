/*
 * Print station tab for product editing. The product goes straight into a view model, which also
 * decides validation and saving.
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
    public partial class ProductPrintStationPlugin : UserControl, IValidatedProductPlugin
    {
        public Product Product { get => viewModel.Product; set => viewModel.Product = value; }

        public string DisplayName { get; }
        /// <summary>
        /// Fixed at 2, unlike the group tab's index.
        /// </summary>
        public int DisplayIndex => 2;

        public ProductPrintStationPlugin()
        {
            InitializeComponent();

            // Translated once when the tab is built.
            DisplayName = TranslationService.GetTranslation("Print.Stations");
        }

        public void Initialize()
        {
        }

        public bool Save()
        {
            return viewModel.Save();
        }

        /// <summary>
        /// Both the result and the message come unchanged from the view model.
        /// </summary>
        public bool Validate(out string message)
        {
            return viewModel.Validate(out message);
        }
    }
}
