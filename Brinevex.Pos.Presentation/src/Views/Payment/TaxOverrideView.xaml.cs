/*
 * Edits the tax override for the order held by the payment view model in the workflow's
 * "VIEW_MODEL" variable. Save has no can-execute handler, so it is not gated on validation. Cancel
 * continues the workflow without saving.
 */
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Common;
using Brinevex.Pos.ViewModels;
using System.Windows;
using System.Windows.Input;

namespace Brinevex.Pos.Presentation.Views.Payment
{
    /// <summary>
    /// Interaction logic for TaxOverrideView.xaml
    /// </summary>
    public partial class TaxOverrideView : BrinevexPage
    {
        private TaxOverrideViewModel ViewModel => DataContext as TaxOverrideViewModel;

        public TaxOverrideView()
        {
            InitializeComponent();

            var order = BrinevexContainer.Resolve<WorkflowExecutor>().Current.GetVariable<PaymentViewModel>("VIEW_MODEL").Order;

            CommandBindings.Add(new CommandBinding(ApplicationCommands.Save, OnSave));

            // ViewModel is read from DataContext, so the order is handed over only after
            // InitializeComponent.
            ViewModel.Order = order;
        }

        private void OnSave(object sender, ExecutedRoutedEventArgs e)
        {
            ViewModel.Save();
        }

        /// <summary>
        /// Moves on without calling Save, so nothing edited is stored.
        /// </summary>
        private void OnCancel(object sender, RoutedEventArgs e)
        {
            ViewModel.Continue();
        }
    }
}
