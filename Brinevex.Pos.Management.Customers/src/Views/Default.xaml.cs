/*
 * Hosts the customer management screen as a plugin: a grid bound to viewModel, commands for new,
 * edit and refresh, and a flyout where a resolved ICustomerView edits one customer. Opening a
 * customer subscribes to its CustomerChanged event, and the result is applied to the view model.
 * The subscription and the editor's view model are torn down when the flyout collapses or Close
 * runs. On first load, a guided tour pointing at the new-customer button is added when no
 * completion is stored and no customers exist. Static flags cache tour state, so
 * ShouldRunGuidedTour consults the stored property and customer service at most once per process.
 */
using Brinevex.Common.Text;
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Common.Extensions;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Pos.Facade.Services;
using Brinevex.Pos.Management.Core;
using Brinevex.Pos.Management.Customers.ViewModels;
using Brinevex.Pos.Management.ViewModels;
using Brinevex.Pos.Presentation;
using Brinevex.Pos.Presentation.Controls;
using Brinevex.Pos.ViewModels;
using Brinevex.Wpf.Toolkit.Controls;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Brinevex.Pos.Management.Customers.Views
{
    [AccessKey("Management.Customers")]
    public partial class Default : UserControl, IManagementPlugin, IGuidedTourElement
    {
        private string _name;
        /// <summary>
        /// Shared by every instance; it is frozen in the static constructor so it is immutable and
        /// usable across threads.
        /// </summary>
        private static Geometry icon;
        private GuidedTour tour;
        /// <summary>
        /// Null means not yet determined; being static, the answer lasts for the process across
        /// instances of this view.
        /// </summary>
        private static bool? isAddCustomerGuidedTourExecuted;
        private static bool? isCustomersMenuGuidedTourExecuted;

        private IApplicationService ApplicationService => BrinevexContainer.Resolve<IApplicationService>();

        static Default()
        {
            icon = Geometry.Parse("M10.118 16.064c2.293-.529 4.428-.993 3.394-2.945-3.146-5.942-.834-9.119 2.488-9.119 3.388 0 5.644 3.299 2.488 9.119-1.065 1.964 1.149 2.427 3.394 2.945 1.986.459 2.118 1.43 2.118 3.111l-.003.825h-15.994c0-2.196-.176-3.407 2.115-3.936zm-10.116 3.936h6.001c-.028-6.542 2.995-3.697 2.995-8.901 0-2.009-1.311-3.099-2.998-3.099-2.492 0-4.226 2.383-1.866 6.839.775 1.464-.825 1.812-2.545 2.209-1.49.344-1.589 1.072-1.589 2.333l.002.619z");
            icon.Freeze();
        }

        public Default()
        {
            InitializeComponent();

            this._name = TranslationService.GetTranslation("Management.Customers");
            Loaded += OnLoaded;

            // Commands
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.New, OnNew));
            // CanEdit keeps Edit disabled until the grid has a selection, which
            // EditSelectedCustomer relies on when it reads SelectedItem.Id.
            this.CommandBindings.Add(new CommandBinding(CustomCommands.Edit, OnEdit, CanEdit));
            this.CommandBindings.Add(new CommandBinding(NavigationCommands.Refresh, OnRefresh));

        }

        /// <summary>
        /// On loaded event.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event args.</param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Detached at once so the setup below runs only on the first load.
            Loaded -= OnLoaded;

            // Must be done from dispatcher; Flyout might still be in collapsed mode and handler will be attached after,
            // resulting in problems
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Subscribed so that collapsing the flyout releases the editor opened by
                // OpenCustomerView.
                View.Flyout.Collapsed += OnFlyoutCollapsed;

                // Clear this setting from other guided tour, since context and executed state is not yet saved (app was not restarted)
                if (Session.Get<bool>("GuidedTour.Management.Customers.Add"))
                {
                    // Cleanup setting on context add executed state, in case it was not yet cleaned up
                    Session.Set("GuidedTour.Management.Documents.Add", false);
                }

                // AddGuidedTour marks the tour as executed, so later loads in this process skip
                // it.
                if (ShouldRunGuidedTour)
                {
                    AddGuidedTour();
                }

            }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        }

        private bool ShouldRunGuidedTour
        {
            get
            {
                // The first evaluation reads the stored property. If it is absent and customers
                // exist, the tour counts as done without being shown. If it is absent and there
                // are no customers, the flag stays false and true is returned; later calls also
                // return true from the cached false until AddGuidedTour or OnTourClosed set it.
                if (!isAddCustomerGuidedTourExecuted.HasValue)
                {
                    isAddCustomerGuidedTourExecuted = (ApplicationService.GetProperty("GuidedTour.Management.Customers.Add") != null);

                    // If not executed, evaluate on customers and items
                    if (!isAddCustomerGuidedTourExecuted.Value)
                    {
                        // If has customers, set tour as executed without actually executing it
                        if (BrinevexContainer.Resolve<ICustomerService>().HasCustomers())
                        {
                            isAddCustomerGuidedTourExecuted = true;

                            return false;
                        }
                        // Otherwise, should execute
                        else
                        {
                            return true;
                        }
                    }
                }

                return !isAddCustomerGuidedTourExecuted.Value;
            }
        }

        private void AddGuidedTour()
        {
            tour = new GuidedTour()
            {
                Context = "GuidedTour.Management.Customers.Add",
            };

            // Set before the tour is shown, so a reload during the tour does not add a second one;
            // the persistent record is written only in OnTourClosed.
            isAddCustomerGuidedTourExecuted = true;

            tour.Closed += OnTourClosed;
            tour.Items = new GuidedTourItem[]
            {
                new GuidedTourItem
                {
                    Title = TranslationService.GetTranslation("Management.Customers.Guide.Add.Title"),
                    Content = TranslationService.GetTranslation("Management.Customers.Guide.Add.Content"),
                    Placement = GuidedTourItem.ItemPlacement.Left,
                    Target = btnNewCustomer,
                    AlternateTargets = new []{ ctxNew }
                },
            };

            // The tour appears once added to the content grid; its single item targets
            // btnNewCustomer, with ctxNew as an alternate.
            ContentGrid.Children.Add(tour);
        }

        private void OnTourClosed(object sender, RoutedEventArgs e)
        {
            isAddCustomerGuidedTourExecuted = true;

            // Persists completion, so on the next start the property is found and
            // ShouldRunGuidedTour returns false.
            ApplicationService.AddProperty(new ApplicationProperty("GuidedTour.Management.Customers.Add", "1"));
        }

        private void OnFlyoutCollapsed(object sender, RoutedEventArgs e)
        {
            RemoveFlyoutContentEventListeners(sender as Flyout);
        }

        private void RemoveFlyoutContentEventListeners(Flyout flyout)
        {
            object content = flyout.Content;

            // Only editor views were subscribed by OpenCustomerView; other content is left alone.
            // The content must be a FrameworkElement whose DataContext is a ViewModelBase, which
            // is disposed here.
            if (content is ICustomerView)
            {
                ((ICustomerView)content).CustomerChanged -= OnCustomerChanged;
                ((ViewModelBase)((FrameworkElement)content).DataContext).Dispose();
            }
        }

        private void OnRefresh(object sender, ExecutedRoutedEventArgs e)
        {
            viewModel.OnRefresh();
        }

        private void OnNew(object sender, ExecutedRoutedEventArgs e)
        {
            // A new Customer has no Id, which OpenCustomerView treats as add mode.
            this.OpenCustomerView(new Customer());
        }

        private void CanEdit(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = viewModel.SelectedItem != null;
        }

        private void OnEdit(object sender, ExecutedRoutedEventArgs e)
        {
            EditSelectedCustomer();
        }

        private void EditSelectedCustomer()
        {
            // Reloads the customer from the facade by Id instead of editing the grid's row object.
            this.OpenCustomerView(Singleton<CustomerFacade>.Instance.GetCustomer(viewModel.SelectedItem.Id));
        }

        private void OpenCustomerView(Customer customer)
        {
            // An unfinished tour is cancelled before the editor opens.
            if (tour != null && !tour.IsCompleted)
            {
                tour.Cancel();
            }

            // Resolve view by contract
            ICustomerView customerView = BrinevexContainer.GetInstance<ICustomerView>();

            // A fresh editor is resolved on each call; its subscription is removed again in
            // RemoveFlyoutContentEventListeners.
            customerView.Customer = customer;
            customerView.CustomerChanged += OnCustomerChanged;
            // A null Id selects add mode and the New title; otherwise the editor is in edit mode
            // and the title includes the customer name.
            customerView.EditMode = customer.Id == null ? EditMode.Add : EditMode.Edit;

            View.FlyoutTitle = customer.Id == null
                ? TranslationService.GetTranslation("Management.Customers.New")
                : string.Format(TranslationService.GetTranslation("Management.Customers.Customer.Edit"), customer.Name);
            View.FlyoutContent = customerView;

            View.Flyout.Show();
        }

        private void OnCustomerChanged(object sender, CustomerChangedEventArgs e)
        {
            // A cancelled edit leaves the grid unchanged, but the flyout is hidden in every case.
            if (!e.IsCanceled)
            {
                if (e.Mode == EditMode.Add)
                {
                    viewModel.AddCustomer(e.Customer);
                }
                else
                {
                    viewModel.UpdateCustomer(e.Customer);

                    // NOTE: Refresh is done because of Country display in the grid
                    grid.Items.Refresh();
                }
            }

            View.Flyout.Hide();
        }

        #region IManagementPlugin

        /// <summary>
        /// Intializes plugin.
        /// </summary>
        public void Initialize()
        {

        }

        /// <summary>
        /// Gets diaplay index.
        /// </summary>
        public int DisplayIndex
        {
            get { return 50; }
        }

        /// <summary>
        /// Gets display name.
        /// </summary>
        public string DisplayName
        {
            get { return _name; }
        }

        /// <summary>
        /// Gets view icon.
        /// </summary>
        public object Icon
        {
            get
            {
                return icon;
            }
        }
        #endregion

        public GuidedTourItem GuidedTourItem {
            get{
				// Reading this property records the menu tour as run for the process, which
				// IsExecuted then reports.
				isCustomersMenuGuidedTourExecuted = true;
				return new GuidedTourItem{
						Title = TranslationService.GetTranslation("Management.Customers.Guide.Title"),
						Content = TranslationService.GetTranslation("Management.Customers.Guide.Content")
					};
            }
        }
        public string Context => "GuidedTour.Management.Customers";
        public string RunAfter => "GuidedTour.Management.Products.Add";
        public bool IsExecuted
        {
            get
            {
                // The first non-null flag wins. A false add-tour flag returns false without
                // consulting the menu flag or the service, and HasCustomers is queried only when
                // both flags are null.
                return isAddCustomerGuidedTourExecuted ?? isCustomersMenuGuidedTourExecuted ?? BrinevexContainer.Resolve<ICustomerService>().HasCustomers();
            }
        }

        public void Close()
        {
            // Nothing is detached once the dispatcher is shutting down.
            if (Dispatcher.HasShutdownStarted)
            {
                return;
            }

            if (View.Flyout != null)
            {
                // An open flyout's editor is released here directly, because OnFlyoutCollapsed is
                // unsubscribed below and would not run for it.
                if (View.Flyout.IsOpen)
                {
                    RemoveFlyoutContentEventListeners(View.Flyout);
                }

                View.Flyout.Collapsed -= OnFlyoutCollapsed;
            }

            if (tour != null)
            {
                tour.Closed -= OnTourClosed;
            }

            // Clear bindings
            this.ClearCommandAndInputBindings();

            // Disposed last, after the handlers and bindings that use it are removed.
            viewModel.Dispose();
        }

        private void OnDataGridRowDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                // Only a left double-click on an already selected row opens the editor; marking it
                // Handled stops the routed event from reaching further handlers.
                if (sender is DataGridRow && ((DataGridRow)sender).IsSelected)
                {
                    e.Handled = true;
                    EditSelectedCustomer();
                }
            }
        }

        private void OnDataGridSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Selector selector = sender as Selector;
            DataGrid grid = (sender as DataGrid);

            // Scrolls the new selection into view; a cleared selection or a sender that is not a
            // DataGrid is ignored.
            if (grid != null && selector.SelectedItem != null && grid.SelectedIndex >= 0)
            {
                grid.ScrollIntoView(selector.SelectedItem);
            }
        }
    }
}
