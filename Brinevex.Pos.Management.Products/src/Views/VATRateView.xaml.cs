/*
 * Code-behind of the VAT rate editor: VATRate passes straight through to the view model, and the
 * Save command stays disabled until the view model is valid. A successful save, or closing, raises
 * VATRateChanged with the current edit mode, with closing marked as cancelled; the list view uses
 * this to update its items and hide the editor.
 */
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Brinevex.Pos.Management.Products.Views
{
    [MapType(typeof(IVATRateView))]
    public partial class VATRateView : UserControl, IVATRateView
    {
        public event EventHandler<VatRateEventArgs> VATRateChanged;

        public VATRateView()
        {
            InitializeComponent();

            CommandBindings.Add(new CommandBinding(ApplicationCommands.Save, OnSave, CanSave));

            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing here means the name box takes keyboard focus only on the first load.
            Loaded -= OnLoaded;

            Keyboard.Focus(tbxName);
        }

        private void OnSave(object sender, ExecutedRoutedEventArgs e)
        {
            // On a failed save the view model has already shown the error and no event is raised,
            // so the list view does not hide the editor.
            if (viewModel.Save())
            {
                VATRateChanged?.Invoke(this, new VatRateEventArgs { EditMode = EditMode, VATRate = VATRate });
            }
        }

        private void CanSave(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = viewModel.IsValid;
        }

        public VATRate VATRate
        {
            get
            {
                return viewModel.VATRate;
            }
            set
            {
                viewModel.VATRate = value;
            }
        }

        public EditMode EditMode { get; set; }

        private void OnClose(object sender, RoutedEventArgs e)
        {
            // IsCanceled tells the listener not to add or update the rate, though the current
            // VATRate is still passed along.
            VATRateChanged?.Invoke(this, new VatRateEventArgs { EditMode = EditMode, IsCanceled = true, VATRate = VATRate });
        }
    }
}
