/*
 * Management plugin that lists taxes in a grid and edits them in a flyout. New, Edit and a row
 * double-click all open a tax editor through OpenTaxView. The editor's TaxChanged event sends the
 * result back, where it is added or updated through the view model, and then the flyout is hidden
 * and the grid refreshed. A separate switch-taxes flyout follows the same show, complete and hide
 * pattern. When the flyout collapses, each handler is detached and the editor's own data context
 * is disposed.
 */
using System;
using Brinevex.Wpf.Toolkit.Controls;
using Brinevex.Pos.Management.Core;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;
using System.Windows;
using Brinevex.Pos.Presentation;
using Brinevex.Pos.Management.Products.ViewModels;
using System.Windows.Input;
using Brinevex.Pos.Core.Models;
using Brinevex.Common.Text;
using Brinevex.Pos.Presentation.Controls;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Brinevex.Pos.Common.Extensions;

namespace Brinevex.Pos.Management.Products.Views
{
    [AccessKey("Management.TaxRates")]
    public partial class TaxesView : IManagementPlugin
    {
        /// <summary>
        /// The icon geometry is built once in the static constructor and shared by every instance.
        /// </summary>
        private static Geometry icon;

        public TaxesView()
        {
            InitializeComponent();

            DisplayName = TranslationService.GetTranslation("Management.Products.Taxes");

            CommandBindings.Add(new CommandBinding(ApplicationCommands.New, OnNew));
            CommandBindings.Add(new CommandBinding(NavigationCommands.Refresh, OnRefresh));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Delete, OnDelete, CanDelete));
            CommandBindings.Add(new CommandBinding(CustomCommands.Edit, OnEdit, CanEdit));

            Loaded += OnLoaded;
        }        
             
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Loaded -= OnLoaded;

            // Collapsed is subscribed once, after dispatcher work at higher priority has run, and
            // Close removes the subscription again.
            Dispatcher.BeginInvoke(new Action(() =>
            {            
                view.Flyout.Collapsed += OnFlyoutCollapsed;

            }), DispatcherPriority.ApplicationIdle);
        }

        private void OnFlyoutCollapsed(object sender, RoutedEventArgs e)
        {
            // The handler is detached on every collapse, so opening the flyout again does not
            // stack subscriptions. Removing a handler that is already gone, as when OnTaxChanged
            // detached it itself, does nothing.
            var flyout = sender as Flyout;

            if (flyout.Content is ITaxView)
            {
                ((ITaxView)flyout.Content).TaxChanged -= OnTaxChanged;
            }
            else if (flyout.Content is SwitchTaxView)
            {
                ((SwitchTaxView)flyout.Content).Completed -= OnSwitchTaxesViewCompleted;
            }

            var context = (flyout.Content as FrameworkElement).DataContext;

            if (context != null)
            {
                // This disposes the editor's data context but skips it when it is this list's own
                // DataContext.
                if (context != DataContext && context is IDisposable)
                {
                    (context as IDisposable).Dispose();
                }
            }
        }

        private void OnEdit(object sender, ExecutedRoutedEventArgs e)
        {
            OpenTaxView(viewModel.SelectedItem);
        }

        private void CanEdit(object sender, CanExecuteRoutedEventArgs e)
        {
            // Edit needs a selected row.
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
            // Delete likewise needs a selected row.
            e.CanExecute = viewModel.SelectedItem != null;
        }

        private void OnNew(object sender, ExecutedRoutedEventArgs e)
        {
            OpenTaxView(new Tax());
        }

        private void OpenTaxView(Tax tax)
        {
            var view = BrinevexContainer.GetInstance<ITaxView>();
            view.Tax = tax.Clone() as Tax;
            // A tax whose Id is null opens in Create mode, and any other tax opens in Edit mode.
            // OnTaxChanged relies on this to choose between adding and updating.
            view.EditMode = tax.Id == null ? EditMode.Create : EditMode.Edit;

            // Edit titles insert the tax name into the translated template, while new taxes get a
            // fixed title.
            var title = tax.Id != null ? string.Format(TranslationService.GetTranslation("Management.Products.Taxes.Edit.Title"), tax.Name) : TranslationService.GetTranslation("Management.Products.Taxes.New");

            this.view.FlyoutContent = view;
            this.view.FlyoutTitle = title;

            // The handler is attached before Show, so a save or close from the editor is never
            // missed.
            view.TaxChanged += OnTaxChanged;

            this.view.Flyout.Show();
        }

        /// <summary>
        /// The handler removes itself, so one save or close ends the session. A canceled result
        /// skips the add or update, but the flyout is still hidden.
        /// </summary>
        private void OnTaxChanged(object sender, TaxChangedEventArgs e)
        {
            ((ITaxView)sender).TaxChanged -= OnTaxChanged;

            if (!e.IsCanceled)
            {
                if (e.EditMode == EditMode.Create)
                {
                    viewModel.OnAddTax(e.Tax);
                }
                else //Update existing
                {
                    viewModel.OnUpdateTax(e.Tax);
                }
            }

            view.Flyout.Hide();
            // Refreshing makes the grid rows show the changed values.
            grid.Items.Refresh();
        }

        #region IManagementPlugin

        public int DisplayIndex
        {
            get
            {
                return 200;
            }
        }

        public string DisplayName { get; }

        public object Icon
        {
            get
            {
                return icon;
            }
        }

        public void Initialize()
        {
        }

        /// <summary>
        /// This detaches the collapse handler only when a flyout exists, then disposes the list
        /// view model.
        /// </summary>
        public void Close()
        {
            this.ClearCommandAndInputBindings();

            if (view.Flyout != null)
            {
                view.Flyout.Collapsed -= OnFlyoutCollapsed;
            }

            this.ClearCommandAndInputBindings();

            viewModel.Dispose();
        }

        static TaxesView()
        {
            icon = Geometry.Parse("M7,4A3,3 0 0,1 10,7A3,3 0 0,1 7,10A3,3 0 0,1 4,7A3,3 0 0,1 7,4M17,14A3,3 0 0,1 20,17A3,3 0 0,1 17,20A3,3 0 0,1 14,17A3,3 0 0,1 17,14M20,5.41L5.41,20L4,18.59L18.59,4L20,5.41Z");
            // Freezing makes the shared geometry immutable, so all instances can use it.
            icon.Freeze();
        }

        #endregion

        private void OnDataGridRowDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only a double-click on a selected row opens the editor, and the editor works on
            // SelectedItem.
            if (sender is DataGridRow && (sender as DataGridRow).IsSelected)
            {
                OpenTaxView(viewModel.SelectedItem);
            }
        }

        private void OnSwitchTaxes(object sender, RoutedEventArgs e)
        {
            // The switch view is created directly rather than from the container. Its Completed
            // handler is removed either here on completion or on collapse.
            var view = new SwitchTaxView();
            view.Completed += OnSwitchTaxesViewCompleted;

            this.view.FlyoutContent = view;
            this.view.FlyoutTitle = TranslationService.GetTranslation("Management.Products.Taxes.Switch"); 

            this.view.Flyout.Show();
        }

        private void OnSwitchTaxesViewCompleted(object sender, EventArgs e)
        {
            ((SwitchTaxView)sender).Completed -= OnSwitchTaxesViewCompleted;

            view.Flyout.Hide();
        }
    }
}
