/*
 * Passes the continue button's click to the view model in DataContext, which must be a
 * SelectBusinessDayViewModel or the cast throws.
 */
using Brinevex.Pos.ViewModels;
using System.Windows;

namespace Brinevex.Pos.Presentation.Views.BusinessDay
{
    /// <summary>
    /// Interaction logic for SelectBusinessDay.xaml
    /// </summary>
    public partial class SelectBusinessDay : BrinevexPage
    {
        public SelectBusinessDay()
        {
            InitializeComponent();
        }

        private void OnContinue(object sender, RoutedEventArgs e)
        {
            ((SelectBusinessDayViewModel)DataContext).OnContinue();
        }
    }
}
