/*
 * Code-behind for the form that edits one tax. The Save command stays disabled until the view
 * model reports the input valid. A save that succeeds raises TaxChanged with the edit mode and the
 * tax, and closing the form raises the same event flagged as canceled. Tax passes straight through
 * to the view model.
 */
using System;
using Brinevex.Pos.Core;
using Brinevex.Pos.Management.Products.ViewModels;
using Brinevex.Pos.Core.Models;
using System.Windows.Input;
using System.Windows;

namespace Brinevex.Pos.Management.Products.Views
{
    [MapType(typeof(ITaxView))]
    public partial class TaxView : ITaxView
    {
        /// <summary>
        /// Raised both after a successful save and on close, so subscribers must check IsCanceled
        /// to tell the two apart.
        /// </summary>
        public event EventHandler<TaxChangedEventArgs> TaxChanged;

        public TaxView()
        {
            InitializeComponent();

            CommandBindings.Add(new CommandBinding(ApplicationCommands.Save, OnSave, CanSave));

            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing means focus goes to the name box only on the first load.
            Loaded -= OnLoaded;

            Keyboard.Focus(tbxName);
        }

        private void OnSave(object sender, ExecutedRoutedEventArgs e)
        {
            // The event fires only when the view model reports the save succeeded, so on failure
            // the form stays open.
            if (viewModel.Save(true))
            {
                TaxChanged?.Invoke(this, new TaxChangedEventArgs()
                {
                    EditMode = EditMode,
                    Tax = Tax
                });
            }
        }

        private void CanSave(object sender, CanExecuteRoutedEventArgs e)
        {
            // WPF re-queries this, so the Save button stays disabled while the view model is
            // invalid.
            e.CanExecute = viewModel.IsValid;
        }

        #region ITaxView

        public Tax Tax
        {
            get
            {
                return viewModel.Tax;
            }
            set
            {
                viewModel.Tax = value;
            }
        }

        public EditMode EditMode { get; set; }

        #endregion

        /// <summary>
        /// A cancel still passes along the current Tax, including any unsaved edits.
        /// </summary>
        private void OnClose(object sender, RoutedEventArgs e)
        {
            TaxChanged?.Invoke(this, new TaxChangedEventArgs()
            {
                EditMode = EditMode,
                IsCanceled = true,
                Tax = Tax
            });
        }
    }
}
