/*
 * A WPF user control for the products import region lets the user pick a CSV file for the advanced
 * import. It reports its translated name and a sort index to the plugin host, and it hands the
 * chosen path to the view model in its DataContext.
 */
using Brinevex.Pos.Core.Models;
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
    /// Interaction logic for AdvancedProductsImportControl.xaml
    /// </summary>
    [Region(Constants.REGION_IMPORT_PRODUCTS)]
    public partial class AdvancedProductsImportControl : UserControl, IVisualPlugin
    {
        AdvancedImportViewModel ViewModel
        {
            // The view model is read from DataContext on each access, so the control depends on
            // its host assigning an AdvancedImportViewModel.
            get { return DataContext as AdvancedImportViewModel; }
        }

        public AdvancedProductsImportControl()
        {
            InitializeComponent();
        }

        public string DisplayName => TranslationService.GetTranslation("Management.Products.Import.Advanced");

        /// <summary>
        /// The index is 10 here and 0 for ImportProductsControl, so the two plugins can be ordered.
        /// </summary>
        public int DisplayIndex => 10;

        public void Initialize()
        {
        }

        private void OnSelectFile(object sender, RoutedEventArgs e)
        {
            var dlg = new OpenFileDialog();
            dlg.Filter = "CSV files|*.csv";

            // ShowDialog returns a nullable bool, and GetValueOrDefault treats null the same as
            // false. Cancelling the dialog therefore leaves the view model's FileName unchanged.
            if (dlg.ShowDialog().GetValueOrDefault())
            {
                ViewModel.FileName = dlg.FileName;
            }
        }
    }
}
