/*
 * Button handlers that set the view model's StartDate to the start of a preset period: today,
 * yesterday, this or last week, month or year. Each date is worked out from DateTime.Today with
 * the date extensions, and no other view model state is touched.
 */
using Brinevex.Common;
using Brinevex.Pos.MovingAveragePrice.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Brinevex.Pos.MovingAveragePrice.Views
{
    /// <summary>
    /// Interaction logic for RecalculateMovingAveragePriceView.xaml
    /// </summary>
    public partial class RecalculateMovingAveragePriceView : UserControl
    {
        public RecalculateMovingAveragePriceView()
        {
            InitializeComponent();
        }

        private void OnThisWeek(object sender, RoutedEventArgs e)
        {
            this.viewModel.StartDate = DateTime.Today.ToWeekStart();

        }

        private void OnLastWeek(object sender, RoutedEventArgs e)
        {
            // Going back seven days lands inside the previous week, so its week start is last
            // week's start.
            this.viewModel.StartDate = DateTime.Today.AddDays(-7).ToWeekStart();
        }

        private void OnThisMonth(object sender, RoutedEventArgs e)
        {
            this.viewModel.StartDate = DateTime.Today.ToMonthStart();
        }

        private void OnLastMonth(object sender, RoutedEventArgs e)
        {
            // Stepping one day back from this month's start reaches the previous month, for
            // example from 15 March to the last day of February, whose month start is then taken.
            this.viewModel.StartDate = DateTime.Today.ToMonthStart().AddDays(-1).ToMonthStart();
        }

        private void OnThisYear(object sender, RoutedEventArgs e)
        {
            this.viewModel.StartDate = DateTime.Today.ToYearStart();
        }

        private void OnLastYear(object sender, RoutedEventArgs e)
        {
            // The same one-day step back, applied to years.
            this.viewModel.StartDate = DateTime.Today.ToYearStart().AddDays(-1).ToYearStart();
        }

        private void OnToday(object sender, RoutedEventArgs e)
        {
            this.viewModel.StartDate = DateTime.Today;
        }

        private void OnYesterday(object sender, RoutedEventArgs e)
        {
            this.viewModel.StartDate = DateTime.Today.AddDays(-1);
        }
    }
}
