/*
 * Dialog that hosts a tabbed wizard for copying a price list or changing its prices. It edits a
 * clone of the given list, so the caller's instance stays unchanged unless it takes the list from
 * the Complete event. In Change mode the first tab is removed. When the window closes, Complete is
 * raised only if the dialog was not cancelled and the view model reports the wizard complete.
 */
namespace Brinevex.Pos.PriceLists.Management.Views
{
    using Brinevex.Pos.Core;
    using Brinevex.Pos.PriceLists.Models;
    using System;
    using System.ComponentModel;
    using System.Windows;
using Brinevex.Common.Text;

    public partial class PriceListWizard : Window
    {
        public PriceListWizard(PriceList priceList, EditMode mode)
        {
            InitializeComponent();

            viewModel.EditMode = mode;
            // Works on a clone, so cancelling leaves the passed-in price list as it was.
            viewModel.PriceList = priceList.Clone() as PriceList;

            if (mode == EditMode.Change)
            {
                // The first tab is dropped, and the tab after it becomes index 0.
                tabControl.Items.Remove(tabControl.Items[0]);

                // Set second tab as first one as it is change prices wizard
                tabControl.SelectedItem = tabControl.Items[0];
            }
            else
            {
                // Any mode other than Change starts with an empty name.
                viewModel.Name = string.Empty;
            }

            // The title key is Copy in Copy mode and ChangePrices in every other mode.
            this.Title = TranslationService.GetTranslation($"PriceLists.{(mode == EditMode.Copy ? "Copy" : "ChangePrices")}");

            // Counted after any tab removal, so Change mode has one step fewer.
            viewModel.NumberOfSteps = tabControl.Items.Count;
            viewModel.CurrentIndex = 0;

            // Until position window is loaded, flow direction is not correct
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                this.FlowDirection = ApplicationData.Instance.FlowDirection;
            }

            this.Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing means this runs only on the first load.
            this.Loaded -= OnLoaded;

            if(viewModel.EditMode == EditMode.Copy)
            {
                // Focusing and selecting the name box is queued at Input priority instead of being
                // done inline.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.tbxName.Focus();
                    this.tbxName.SelectAll();
                }), System.Windows.Threading.DispatcherPriority.Input);
            }
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void OnWindowClosing(object sender, CancelEventArgs e)
        {
            // A null DialogResult, such as closing from the title bar, also passes; only an
            // explicit false blocks Complete.
            if (this.DialogResult != false && viewModel.IsWizardComplete)
            {
                this.Complete?.Invoke(this, new PriceListChangedEventArgs(viewModel.PriceList) { EditMode = viewModel.EditMode });
            }
        }

        private void OnClose(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        public event EventHandler<PriceListChangedEventArgs> Complete;
    }
}
