/*
 * Puts keyboard focus in the amount box when the control first loads and whenever the cash-in type
 * changes, and reports whether the amount's binding holds a validation error.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Brinevex.Pos.Presentation.Views.Partials
{
    public partial class StartingCashControl : UserControl
    {
        public StartingCashControl()
        {
            InitializeComponent();

            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing first means focus is set on the first load only, not on each reload.
            Loaded -= OnLoaded;

            Dispatcher.BeginInvoke(new System.Action(() =>
            {
                tbAmount.Focus();

            }), DispatcherPriority.Input);
        }

        public bool IsValid
        {
            // With no binding the expression is null, which counts as valid.
            get => tbAmount.GetBindingExpression(TextBox.TextProperty)?.HasError != true;
        }

        private void OnCashInTypeChanged(object sender, RoutedEventArgs e)
        {
            tbAmount.Focus();
        }
    }
}
