/*
 * Fills the list with the order facade's cash registers when the dialog is constructed; the first
 * selection change raises Selected with the chosen register and then ends the modal dialog.
 */
using Brinevex.Pos.Common;
using Brinevex.Pos.Common.Views;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using System;
using System.Windows.Controls;

namespace Brinevex.Pos.Presentation.Views.Dialogs
{
    /// <summary>
    /// Lists the cash registers; picking one raises Selected with it and closes with true.
    /// </summary>
    [MapType(typeof(ICashRegisterSelection))]
    public partial class CashRegisterSelection : ModalDialog, ICashRegisterSelection
    {
        public event EventHandler<CashRegisterEventArgs> Selected;

        public CashRegisterSelection()
        {
            InitializeComponent();
            registers.ItemsSource = Singleton<OrderFacade>.Instance.GetCasheRegisters();
        }

        public override bool AllowBackdrop => true;

        private void OnSelected(object sender, SelectionChangedEventArgs e)
        {
            Selected?.Invoke(this, new CashRegisterEventArgs((CashRegister)registers.SelectedItem));
            // The DialogResult setter closes the dialog through ModalDialog, so this runs after
            // every Selected handler has returned.
            DialogResult = true;
        }
    }
}
