/*
 * A plugin control for the products import region selects a CSV file for the plain CSV import. It
 * exposes a translated display name and an index of 0 to the plugin host, and it writes the
 * selected path to viewModel.FileName.
 */
using Brinevex.Pos.Management.Products.ViewModels;
using Brinevex.Pos.Presentation;
using Microsoft.Win32;
using Brinevex.Common.Text;
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;
using System.Windows;
using System.Windows.Controls;

namespace Brinevex.Pos.Management.Products.Views.Partials
{
    /// <summary>
    /// Interaction logic for ImportProductsControl.xaml
    /// </summary>
    [Region(Constants.REGION_IMPORT_PRODUCTS)]
    public partial class ImportProductsControl : UserControl, IVisualPlugin
    {
        public ImportProductsControl()
        {
            InitializeComponent();
        }

        public string DisplayName => TranslationService.GetTranslation("Management.Products.Import.Csv");

        public int DisplayIndex => 0;

        public void Initialize()
        {
        }

        private void OnSelectFile(object sender, RoutedEventArgs e)
        {
            var dlg = new OpenFileDialog();
            dlg.Filter = "CSV files|*.csv";

            // A null or false dialog result, which is what cancelling gives, skips the assignment
            // and keeps the previous file name.
            if (dlg.ShowDialog().GetValueOrDefault())
            {
                viewModel.FileName = dlg.FileName;
            }
        }
    }
}
