/*
 * Puts keyboard focus in the name box and selects its text the first time the control loads; the
 * handler removes itself, so later loads leave focus alone.
 */
using System.Windows;
using System.Windows.Controls;

namespace Brinevex.Pos.Management.PaymentTypes.Views.Partials
{
    /// <summary>
    /// Interaction logic for PaymentTypeControl.xaml
    /// </summary>
    public partial class PaymentTypeControl : UserControl
    {
        public PaymentTypeControl()
        {
            InitializeComponent();

            this.Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Loaded -= OnLoaded;

            this.tbxName.Focus();
            this.tbxName.SelectAll();
        }
    }
}
