/*
 * Lets the user pick a CSV file with a standard open-file dialog and passes the chosen path to the
 * ImportViewModel held in DataContext.
 */
using Brinevex.Pos.Core;
using Brinevex.Pos.Management.Customers.ViewModels;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;

namespace Brinevex.Pos.Management.Customers.Views
{
    [MapType(typeof(IImportCustomers))]
    public partial class ImportCustomersView : UserControl, IImportCustomers
    {
        /// <summary>
        /// Null unless DataContext is an ImportViewModel, so one must be set before a file is
        /// selected.
        /// </summary>
        private ImportViewModel ViewModel => DataContext as ImportViewModel;

        public ImportCustomersView()
        {
            InitializeComponent();
        }

        private void OnSelectFile(object sender, RoutedEventArgs e)
        {
            OpenFileDialog d = new OpenFileDialog();
            d.Filter = "CSV files|*.csv";

            // ShowDialog returns a nullable bool, so a cancelled or closed dialog leaves FileName
            // unchanged.
            if (d.ShowDialog() == true)
            {
                ViewModel.FileName = d.FileName;
            }
        }
    }
}
