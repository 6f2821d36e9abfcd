/*
 * Management page listing VAT rates, whose routed New, Refresh, Delete and Edit commands, like a
 * row double-click, delegate to the list view model. OpenVatRate puts an IVATRateView into the
 * page's flyout, sets its edit mode from the rate's Uid and subscribes OnTaxChanged. That handler
 * unsubscribes, adds or updates the rate in the view model unless cancelled, hides the flyout and
 * refreshes the grid. When the flyout collapses, the handler is detached again and the editor's
 * DataContext is disposed.
 */
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Management.Core;
using Brinevex.Pos.Management.Products.ViewModels;
using Brinevex.Pos.Print;
using Brinevex.Pos.Presentation;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Brinevex.Pos.Management.Products.Views
{
    [AccessKeyAttribute("Management.TaxRates")]
    public partial class VATRates : UserControl, IManagementPlugin
    {
        private static System.Windows.Media.Geometry icon;

        static VATRates()
        {
            icon = System.Windows.Media.Geometry.Parse("M7,4A3,3 0 0,1 10,7A3,3 0 0,1 7,10A3,3 0 0,1 4,7A3,3 0 0,1 7,4M17,14A3,3 0 0,1 20,17A3,3 0 0,1 17,20A3,3 0 0,1 14,17A3,3 0 0,1 17,14M20,5.41L5.41,20L4,18.59L18.59,4L20,5.41Z");
            // Freezing makes the shared static geometry read-only, so every instance can use it
            // and WPF can share it across threads.
            icon.Freeze();
        }

        private string _name;

        public VATRates()
        {
            InitializeComponent();

            _name = TranslationService.GetTranslation("Management.Products.VATRates");

            CommandBindings.Add(new CommandBinding(ApplicationCommands.New, OnNew));
            CommandBindings.Add(new CommandBinding(NavigationCommands.Refresh, OnRefresh));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Delete, OnDelete, CanDelete));
            CommandBindings.Add(new CommandBinding(CustomCommands.Edit, OnEdit, CanEdit));

            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Loaded -= OnLoaded;

            // The collapse handler is attached at ApplicationIdle priority, after pending layout
            // and rendering work for the loaded control has run.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                 view.Flyout.Collapsed += OnFlyoutCollapsed;
            }), DispatcherPriority.ApplicationIdle);
        }

        /// <summary>
        /// Detaches the editor's handler again, covering a flyout closed without a change event;
        /// removing a handler that is not attached does nothing. The content must be a
        /// FrameworkElement whose DataContext implements IDisposable, or the cast throws.
        /// </summary>
        private void OnFlyoutCollapsed(object sender, RoutedEventArgs e)
        {
            ((IVATRateView)((Wpf.Toolkit.Controls.Flyout)sender).Content).VATRateChanged -= OnTaxChanged;

            ((IDisposable)(((Wpf.Toolkit.Controls.Flyout)sender).Content as FrameworkElement).DataContext).Dispose();
        }

        private void OnEdit(object sender, ExecutedRoutedEventArgs e)
        {
            OpenVatRate(viewModel.SelectedItem);
        }

        private void CanEdit(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = viewModel.SelectedItem != null;
        }

        private void OnRefresh(object sender, ExecutedRoutedEventArgs e)
        {
            viewModel.OnRefresh();
        }

        private void OnDelete(object sender, ExecutedRoutedEventArgs e)
        {
            viewModel.OnDelete();
        }

        private void CanDelete(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = viewModel.SelectedItem != null;
        }

        private void OnNew(object sender, ExecutedRoutedEventArgs e)
        {
            OpenVatRate(new VATRate());
        }

        private void OpenVatRate(VATRate tax)
        {
            var dialog = BrinevexContainer.GetInstance<IVATRateView>();
            dialog.VATRate = tax;

            // A null Uid means the rate has never been saved, so OnTaxChanged adds it to the list;
            // otherwise it replaces the listed entry with the same Uid.
            dialog.EditMode = tax.Uid == null ? EditMode.New : EditMode.Edit;

            var title = tax.Uid != null ? string.Format(TranslationService.GetTranslation("Management.Products.VATRates.Edit.Title"), tax.Name) :
                TranslationService.GetTranslation("Management.Products.VATRates.New");

            view.FlyoutContent = dialog;
            view.FlyoutTitle = title;

            // Subscribed before the flyout is shown; OnTaxChanged removes the handler on the first
            // save or cancel.
            dialog.VATRateChanged += OnTaxChanged;

            view.Flyout.Show();
        }

        /// <summary>
        /// The handler is removed first, so one save or cancel is handled once; the rate is then
        /// added or updated unless cancelled, and the flyout hides either way.
        /// </summary>
        private void OnTaxChanged(object sender, VatRateEventArgs e)
        {
            ((IVATRateView)sender).VATRateChanged -= OnTaxChanged;

            if (!e.IsCanceled)
            {
                if (e.EditMode == EditMode.New)
                {
                    viewModel.OnAddTax(e.VATRate);
                }
                else
                {
                    viewModel.OnUpdateTax(e.VATRate);
                }
            }

            view.Flyout.Hide();

            // Rebuilds the grid's rows from its items view so changed values appear, also after a
            // cancel.
            grid.Items.Refresh();
        }

        public int DisplayIndex
        {
            get { return 200; }
        }

        public string DisplayName
        {
            get { return _name; }
        }

        public object Icon
        {
            get { return icon; }
        }

        public void Initialize()
        {
        }

        public void Close()
        {
            // Detaches the collapse handler attached in OnLoaded, checking first that the flyout
            // exists.
            if(view.Flyout != null)
                view.Flyout.Collapsed -= OnFlyoutCollapsed;
        }

        private void OnDataGridRowDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Opens the editor only for a double-clicked row that is selected, and edits
            // SelectedItem rather than reading the row's own item.
            if (sender is DataGridRow && ((DataGridRow)sender).IsSelected)
            {
                OpenVatRate(viewModel.SelectedItem);
            }
        }
    }
}
