/*
 * Company form that, on its first load, focuses the name box with its text selected so typing
 * replaces it.
 */
using System.Windows;
using System.Windows.Controls;

namespace Brinevex.Pos.Management.Views.Partials
{
    public partial class CompanyControl : UserControl
    {
        public CompanyControl()
        {
            InitializeComponent();

            this.Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= OnLoaded;

            this.tbxName.Focus();
            this.tbxName.SelectAll();
        }
    }
}
