/*
 * Rebuilds the round list each time the DataContext changes: the order's distinct round numbers in
 * ascending order become the items, and rounds holding a line selected for payment become the
 * starting selection. The isLoading flag keeps that rebuild from raising RoundsChanged, so only
 * the user's later changes raise it.
 */
using Brinevex.Pos.ViewModels;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Brinevex.Pos.Presentation.Views.Partials
{
    /// <summary>
    /// Lists the rounds of the transfer's order for choosing; a round starts chosen when one of
    /// its lines is selected for payment.
    /// </summary>
    public partial class RoundsSelection : UserControl
    {
        private bool isLoading;

        public event RoutedEventHandler RoundsChanged;

        public RoundsSelection()
        {
            InitializeComponent();

            DataContextChanged += (s, e) => LoadRounds();
        }

        public IEnumerable<int> SelectedRounds => lstRounds.SelectedItems.Cast<int>().OrderBy(x => x).ToList();

        private void LoadRounds()
        {
            // Any other DataContext, or none, leaves the list with no items and no selection.
            var order = (DataContext as TransferViewModel)?.Order;

            isLoading = true;

            lstRounds.ItemsSource = order?.Select(x => x.RoundNumber).Distinct().OrderBy(x => x).ToList();

            foreach (var round in order?.Where(x => x.IsSelectedForPayment).Select(x => x.RoundNumber).Distinct() ?? Enumerable.Empty<int>())
            {
                lstRounds.SelectedItems.Add(round);
            }

            isLoading = false;
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!isLoading)
            {
                RoundsChanged?.Invoke(this, new RoutedEventArgs());
            }
        }
    }
}
