/*
 * Partial view for a VAT rate that moves keyboard focus to its name box the first time it loads.
 */
using System.Windows;
using System.Windows.Controls;

namespace Brinevex.Pos.Management.Products.Views.Partials
{
    /// <summary>
    /// Interaction logic for VatRateControl.xaml
    /// </summary>
    public partial class VatRateControl : UserControl
    {
        public VatRateControl()
        {
            InitializeComponent();

            Loaded += OnLoaded; 
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Detached before focusing so that later reloads leave focus where the user put it.
            Loaded -= OnLoaded;

            tbxName.Focus();
        }
    }
}
