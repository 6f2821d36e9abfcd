/*
 * Supplies RetailPosPageBase with the keyboard layout's focus and selection steps: tbSearch is the
 * search box and dgOrder holds the order lines.
 */
using System;
using System.Linq;
using System.Windows.Threading;

namespace Brinevex.Pos.Presentation.Views.Retail
{
    /// <summary>
    /// Sales screen of the keyboard layout: the search box and the order's lines.
    /// </summary>
    public partial class Default : RetailPosPageBase
    {
        public Default()
        {
            InitializeComponent();
        }

        protected override void FocusSearchBox()
        {
            // Queued at ContextIdle so that focus and select-all run after pending layout and
            // input work instead of being overridden by it.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                tbSearch.Focus();
                tbSearch.SelectAll();
            }), DispatcherPriority.ContextIdle);
        }

        protected override void SelectFirstItem()
        {
            // FirstOrDefault gives null on an empty order, which clears the selection.
            ViewModel.SelectedItem = ViewModel.Order.Items.FirstOrDefault();
            dgOrder.Focus();
        }

        protected override void SelectLastItem()
        {
            ViewModel.SelectedItem = ViewModel.Order.Items.LastOrDefault();
            dgOrder.Focus();
        }
    }
}
