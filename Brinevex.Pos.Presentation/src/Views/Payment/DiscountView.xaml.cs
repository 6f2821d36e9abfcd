using Brinevex.Pos.Core.Models;
using Brinevex.Pos.ViewModels;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Brinevex.Pos.Presentation.Views.Payment
{
    /// <summary>
    /// Interaction logic for DiscountView.xaml
    /// </summary>
    public partial class DiscountView : BrinevexPage
    {
        private DiscountViewModel ViewModel => DataContext as DiscountViewModel;

        public DiscountView()
        {
            InitializeComponent();

            // DataContext must already be a DiscountViewModel here, since ViewModel is read right
            // after InitializeComponent; otherwise this throws.
            var order = ViewModel.Executor.Current.GetVariable<PaymentViewModel>("VIEW_MODEL").Order;
            ViewModel.Order = order;

            CommandBindings.Add(new CommandBinding(ApplicationCommands.Save, OnSave, CanSave));
        }

        /// <summary>
        /// Recurses through the whole logical tree, so one invalid nested control disables Save;
        /// IsTotalValid is rechecked at every level.
        /// </summary>
        private bool IsValid(DependencyObject obj)
        {
            // The dependency object is valid if it has no errors and all
            // of its children (that are dependency objects) are error-free.
            return !Validation.GetHasError(obj) &&
            LogicalTreeHelper.GetChildren(obj)
            .OfType<DependencyObject>()
            .All(IsValid) && ViewModel.IsTotalValid;
        }

        private void CanSave(object sender, CanExecuteRoutedEventArgs e)
        {
            // sender is the element owning the binding, so validation starts at this page.
            e.CanExecute = IsValid(sender as DependencyObject);
        }

        private void OnSave(object sender, ExecutedRoutedEventArgs e)
        {
            ViewModel.Save();
        }
    }
}
