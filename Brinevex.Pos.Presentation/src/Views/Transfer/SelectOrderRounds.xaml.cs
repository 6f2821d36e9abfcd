/*
 * Lets the user pick order rounds for a transfer. Each change marks the matching order items for
 * payment and then refreshes the view model's summary. Saving passes the picked rounds to
 * TransferRounds.
 */
using Brinevex.Pos.ViewModels;
using System.Windows;
using System.Linq;

namespace Brinevex.Pos.Presentation.Views.Transfer
{
    /// <summary>
    /// Interaction logic for SelectOrderRounds.xaml
    /// </summary>
    public partial class SelectOrderRounds : BrinevexPage
    {
        private TransferViewModel ViewModel => DataContext as TransferViewModel;

        public SelectOrderRounds()
        {
            InitializeComponent();
        }

        protected override void OnPageLoaded()
        {
            base.OnPageLoaded();

            this.ViewModel.LoadSummary();
        }

        protected override void OnPageUnloaded()
        {
            base.OnPageUnloaded();

            this.roundsSelection.RoundsChanged -= OnRoundsChanged;
        }

        private void OnRoundsChanged(object sender, RoutedEventArgs e)
        {
            // The selected rounds are copied once, so the per-item check below does not enumerate
            // the selection again for every item.
            var rounds = this.roundsSelection.SelectedRounds.ToList();

            this.ViewModel.Order.ToList().ForEach(item =>
            {
                item.IsSelectedForPayment = rounds.Any(x => x == item.RoundNumber);
            });

            // The summary reload is deferred to ContextIdle, so it runs only after any queued UI
            // work of higher priority.
            this.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                this.ViewModel.LoadSummary();
            }), System.Windows.Threading.DispatcherPriority.ContextIdle);
        }

        private void OnSave(object sender, RoutedEventArgs e)
        {
            this.ViewModel.TransferRounds(this.roundsSelection.SelectedRounds);
        }
    }
}
