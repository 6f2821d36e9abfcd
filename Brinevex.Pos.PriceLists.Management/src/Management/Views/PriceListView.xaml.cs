/*
 * Edits one price list inside the management screen's flyout and reports the outcome through
 * PriceListChanged. Save raises the event with the list and EditMode only after the view model
 * saves successfully, and Close raises it with IsCanceled set. The owner sets PriceList, which
 * goes straight to the view model, and EditMode before showing the control, and the view model is
 * disposed when the control unloads.
 */
using Brinevex.Pos.Core;
using Brinevex.Pos.PriceLists.Management.ViewModels;
using Brinevex.Pos.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Brinevex.Pos.PriceLists.Management.Views
{
    /// <summary>
    /// Interaction logic for PriceListView.xaml
    /// </summary>
    public partial class PriceListView : UserControl
    {
        /// <summary>
        /// Raised on a successful Save and on Close; a failed Save raises nothing.
        /// </summary>
        public event EventHandler<PriceListChangedEventArgs> PriceListChanged;

        public PriceListView()
        {
            InitializeComponent();

            // Save is enabled only while the view model reports IsValid.
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Save, OnSave, CanSave));

            Loaded += this.OnLoaded;
            Unloaded += this.OnUnloaded;
        }

        void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= OnLoaded;

            // Deferred to Input priority so the name box can take focus once the view is shown;
            // selecting all lets typing replace the existing name.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.tbxName.Focus();
                this.tbxName.SelectAll();
            }), System.Windows.Threading.DispatcherPriority.Input);
        }

        void OnUnloaded(object sender, RoutedEventArgs e)
        {
            this.Unloaded -= OnUnloaded;

            // The handler detaches itself, so the view model is disposed only on the first unload.
            viewModel.Dispose();
        }

        void OnSave(object sender, ExecutedRoutedEventArgs e)
        {
            // When Save returns false the editor stays open and no event is raised.
            if (viewModel.Save())
            {
                PriceListChanged?.Invoke(this, new PriceListChangedEventArgs(this.PriceList)
                {
                    EditMode = this.EditMode
                });
            }            
        }

        void CanSave(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = viewModel.IsValid;
        }

        /// <summary>
        /// Gets or sets the edit mode.
        /// </summary>
        /// <value>
        /// The edit mode.
        /// </value>
        public EditMode EditMode { get; set; }

        /// <summary>
        /// Price list to edit.
        /// </summary>
        /// <value>
        /// The PriceList.
        /// </value>
        public Models.PriceList PriceList
        {
            get { return this.viewModel.PriceList; }
            set { this.viewModel.PriceList = value; }
        }

        private void OnClose(object sender, RoutedEventArgs e)
        {
            // Reports a cancel together with the current list; the management screen then only
            // hides the flyout.
            PriceListChanged?.Invoke(this, new PriceListChangedEventArgs(this.PriceList) {  IsCanceled = true, EditMode = EditMode});
        }
    }
}
