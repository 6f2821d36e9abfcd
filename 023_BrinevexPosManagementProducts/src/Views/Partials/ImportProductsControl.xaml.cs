using Brinevex.Pos.Management.Products.ViewModels;
using Brinevex.Pos.Presentation;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;

namespace Brinevex.Pos.Management.Products.Views.Partials
{
    /// <summary>
    /// Interaction logic for ImportProductsControl.xaml
    /// </summary>
    public partial class ImportProductsControl : UserControl
    {
        public ImportProductsControl()
        {
            InitializeComponent();
        }

        private void OnSelectFile(object sender, RoutedEventArgs e)
        {
            var dlg = new OpenFileDialog();
            dlg.Filter = "CSV files|*.csv";

            // A cancelled dialog gives null or false, and the existing file name is kept.
            if (dlg.ShowDialog().GetValueOrDefault())
            {
                // viewModel is not declared in this class, so it must come from the markup half of
                // this partial class.
                viewModel.FileName = dlg.FileName;
            }
        }
    }
}
