/*
 * Edits one payment in a flyout and reports it through PaymentChanged with the edit mode, or sends
 * only a canceled flag on close. The constructor hooks Loaded to focus the amount box once the
 * view is idle. It also binds Save so that the command is enabled only when a payment type is
 * chosen.
 */
using Brinevex.Pos.Management.Documents.Helpers;
using Brinevex.Pos.Core;
using System;
using System.Windows;
using System.Windows.Input;
using viewmodels = Brinevex.Pos.Management.Documents.ViewModels;

namespace Brinevex.Pos.Management.Documents.Views.Partials
{
    public partial class EditPaymentView : Brinevex.Pos.Management.Core.IDocumentPropertyEditor
    {
        private EditMode editMode;

        /// <summary>
        /// mode is Add when the caller leaves it out.
        /// </summary>
        public EditPaymentView(Brinevex.Pos.Core.Models.Payment payment, EditMode mode = EditMode.Add)
        {
            InitializeComponent();

            Loaded += OnLoaded;

            CommandBindings.Add(new CommandBinding(ApplicationCommands.Save, OnSave, CanSave));
            this.vm.Payment = payment;
            editMode = mode;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The handler unhooks itself, so the amount box is focused only on the first load.
            Loaded -= OnLoaded;

            this.Dispatcher.BeginInvoke((Action)delegate
            {
                FocusManager.SetFocusedElement(this, tbAmount);
                Keyboard.Focus(tbAmount);
                tbAmount.Focus();

            }, System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        }

        private void OnSave(object sender, ExecutedRoutedEventArgs e)
        {
            // Save raises the event straight from the view model's payment, without moving focus
            // first.
            if (PaymentChanged != null)
                PaymentChanged(this, new PaymentChangedEventArgs { Payment = this.vm.Payment, EditMode = editMode });
        }

        private void CanSave(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.vm.PaymentType != null;
        }

        public string Title { get; set; }

        private void OnCloseFlyout(object sender, RoutedEventArgs e)
        {
            if (PaymentChanged != null)
                PaymentChanged(this, new PaymentChangedEventArgs { IsCanceled = true });
        }

        public event EventHandler<PaymentChangedEventArgs> PaymentChanged;
    }
}
