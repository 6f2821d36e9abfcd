/*
 * Runs the view model's Continue command only when the starting cash control reports valid input,
 * and initializes any plugin the user selects.
 */
using Brinevex.Pos.ViewModels;
using System.Windows;

namespace Brinevex.Pos.Presentation.Views.BusinessDay
{
    /// <summary>
    /// Interaction logic for StartingCash.xaml
    /// </summary>
    public partial class StartingCash : BrinevexPage
    {
        public StartingCash()
        {
            InitializeComponent();
        }

        private void OnContinue(object sender, RoutedEventArgs e)
        {
            if (startingCashControl.IsValid)
            {
                ((StartingCashViewModel)DataContext).Continue.Execute(null);
            }
        }

        /// <summary>
        /// The clicked element's DataContext is cast to IPluggable, so any other data context
        /// throws here.
        /// </summary>
        private void OnPluginSelected(object sender, RoutedEventArgs e)
        {
            ((Brinevex.Modularity.IPluggable)((FrameworkElement)sender).DataContext).Initialize();
        }
    }
}
