/*
 * Hosts a form that replaces one tax with another on products. Save is enabled only while the view
 * model is valid. A successful Replace, or closing the form, raises Completed so the host can
 * dismiss the view.
 */
using Brinevex.Pos.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Brinevex.Pos.Management.Products.Views
{
    public partial class SwitchTaxView : UserControl
    {
        #region Events

        public event EventHandler Completed;

        #endregion

        #region Constructor

        public SwitchTaxView()
        {
            InitializeComponent();

            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Save, OnSave, CanSave));
        }

        #endregion

        void OnSave(object sender, ExecutedRoutedEventArgs e)
        {
            // A failed replace keeps the view open, so the user can correct the input and try
            // again.
            if (this.viewModel.Replace())
            {
                Close();
            }
        }

        void CanSave(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.viewModel.IsValid;
        }

        private void OnClose(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Close()
        {
            this.Completed?.Invoke(this, EventArgs.Empty);
        }
    }
}
