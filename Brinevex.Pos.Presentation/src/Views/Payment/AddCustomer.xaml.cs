/*
 * Runs the add-customer page, where Save is gated twice. First, Save stays disabled while the name
 * text box shows a binding validation error, and that check is forced once on load so an empty
 * form starts disabled. Then, when Save runs, the whole customer model is validated. A valid model
 * is saved at once. A failure shows a dialog whose buttons depend on whether the failure can be
 * ignored.
 */
using Brinevex.Pos.Core.Validation;
using Brinevex.Pos.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Brinevex.Pos.Presentation.Views.Payment
{
    /// <summary>
    /// Interaction logic for AddCustomer.xaml
    /// </summary>
    public partial class AddCustomer : BrinevexPage
    {
        public AddCustomer()
        {
            InitializeComponent();

            CommandBindings.Add(new CommandBinding(ApplicationCommands.Save, OnSave, CanSave));
        }

        protected override void OnPageLoaded()
        {
            base.OnPageLoaded();

            // Initial validation
            tbname.GetBindingExpression(TextBox.TextProperty).UpdateSource();
        }

        private void CanSave(object sender, CanExecuteRoutedEventArgs e)
        {
            // Only the name box's binding error is checked here. Other model rules are checked
            // later, in OnSave.
            e.CanExecute = !(bool)tbname.GetValue(Validation.HasErrorProperty);
        }

        private void OnSave(object sender, ExecutedRoutedEventArgs e)
        {
            var viewModel = (AddCustomerViewModel)DataContext;

            // This model-level check runs separately from the binding validation, so it can fail
            // even when the Save button was enabled.
            var result = ModelValidator.Validate(viewModel.Customer);

            if(result.IsValid)
            {
                viewModel.OnSave();

                return;
            }

            // An ignorable failure asks a Yes/No question, and a blocking one shows an OK-only
            // error.
            var dialogResult = viewModel.ShowDialog(result.Message, result.Error, result.CanIgnore ? System.Windows.MessageBoxButton.YesNo : System.Windows.MessageBoxButton.OK, result.CanIgnore ? Common.DialogType.Question : Common.DialogType.Error);

            // A blocking failure or a dismissed dialog (null) does nothing, so the page stays open
            // for editing.
            if (result.CanIgnore && dialogResult != null)
            {
                if (dialogResult == true)
                {
                    viewModel.OnSave();
                    return;
                }
                else
                {
                    // Answering No to an ignorable failure leaves without saving, through the
                    // "Cancel" continuation.
                    viewModel.OnContinue("Cancel");
                }
            }
        }
    }
}
