/*
 * Edits one payment type in a flyout and reports the outcome through PaymentTypeChanged. Its view
 * model holds the payment type, and on load each IPaymentTypePlugin among the presenter's items
 * gets that same object. Save runs every plugin's validation first, then the view model's save,
 * then every plugin's save, and only then raises the event; closing raises it with IsCanceled set.
 */
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Core.Validation;
using Brinevex.Pos.Management.PaymentTypes.ViewModels;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ValidationResult = Brinevex.Pos.Core.Models.ValidationResult;

namespace Brinevex.Pos.Management.PaymentTypes.Views
{
    [MapType(typeof(IPaymentTypeView))]
    public partial class PaymentTypeView : UserControl, IPaymentTypeView
    {
        #region Ctor

        public PaymentTypeView()
        {
            InitializeComponent();

            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Save, OnSave, CanSave));
            this.Unloaded += this.OnUnloaded;
            this.Loaded += OnLoaded;
        }

        #endregion

        #region Methods

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Loaded -= OnLoaded;

            // Queued on the dispatcher at input priority so focus moves once loading has finished.
            Dispatcher.BeginInvoke((System.Action)(() =>
            {
                tbxName.Focus();
            }), System.Windows.Threading.DispatcherPriority.Input);

            foreach (IPaymentTypePlugin plugin in GetPaymentTypePlugins())
            {
                // Plugins receive the model only here, so PaymentType must be set before the view
                // loads, as Default does before showing the flyout.
                plugin.PaymentType = viewModel.PaymentType;
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            Unloaded -= OnUnloaded;

            viewModel.Dispose();
        }

        private void OnSave(object sender, ExecutedRoutedEventArgs e)
        {
            // The first failing plugin shows its message and stops the save, so nothing is
            // persisted.
            foreach (var plugin in GetPaymentTypePlugins())
            {
                ValidationResult validationResult = plugin.Validate();

                if (!validationResult.IsValid)
                {
                    viewModel.ShowDialog(validationResult.Message, validationResult.Error, Pos.Common.DialogType.Error);

                    return;
                }
            }

            // Plugins save only after the payment type itself was saved; on a false result no
            // event is raised and the flyout stays open with the view model's message.
            if (viewModel.Save())
            {
                foreach (IPaymentTypePlugin plugin in GetPaymentTypePlugins())
                {
                    plugin.Save();
                }

                this.PaymentTypeChanged?.Invoke(this, new PaymentTypeChangedEventArgs() { EditMode = this.EditMode, PaymentType = this.PaymentType });
            }
        }

        private IEnumerable<IPaymentTypePlugin> GetPaymentTypePlugins()
        {
            // Yields only items implementing IPaymentTypePlugin, read again from the presenter on
            // every call.
            foreach (var item in paymentTypesPluginPresenter.Items)
            {
                if (item is IPaymentTypePlugin)
                {
                    yield return item as IPaymentTypePlugin;
                }
            }
        }

        private void CanSave(object sender, CanExecuteRoutedEventArgs e)
        {
            // Save is enabled only while the view model's validation passes.
            e.CanExecute = viewModel.IsValid;
        }

        #endregion

        #region IPaymentTypeView Members

        public event EventHandler<PaymentTypeChangedEventArgs> PaymentTypeChanged;

        public PaymentType PaymentType
        {
            get
            {
                return viewModel.PaymentType;
            }
            set
            {
                viewModel.PaymentType = value;
            }
        }

        public EditMode EditMode
        {
            get; set;
        }

        #endregion

        private void OnClose(object sender, RoutedEventArgs e)
        {
            this.PaymentTypeChanged?.Invoke(this, new PaymentTypeChangedEventArgs() { EditMode = this.EditMode, PaymentType = this.PaymentType, IsCanceled = true });
        }
    }
}
