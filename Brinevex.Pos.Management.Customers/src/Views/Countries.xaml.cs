/*
 * Management plugin that lists countries and opens a flyout editor to create or edit one. The
 * constructor binds routed commands for new, edit, delete and refresh; edit and delete are enabled
 * only while the view model has a selected item. Opening the editor resolves an ICountryView,
 * subscribes to its CountryChanged event and shows it in the host's flyout. The handler
 * unsubscribes, applies the change to the list view model unless it was canceled, and hides the
 * flyout. When the flyout collapses the editor's view model is disposed, and Close repeats that
 * cleanup, drops the bindings and disposes the list's view model.
 */
using Brinevex.Common.Text;
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Common.Extensions;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Pos.Management;
using Brinevex.Pos.Management.Core;
using Brinevex.Pos.Management.Customers;
using Brinevex.Pos.Presentation;
using Brinevex.Wpf.Toolkit.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Brinevex.Pos.Management.Customers.Views
{
    [AccessKey("Management.Countries")]
    public partial class Countries : UserControl, IManagementPlugin
    {
        /// <summary>
        /// Translated once in the constructor and returned unchanged by DisplayName.
        /// </summary>
        private string _name;

        public Countries()
        {
            InitializeComponent();

            _name = TranslationService.GetTranslation("Management.Countries");

            // New command
            CommandBindings.Add(new CommandBinding(ApplicationCommands.New,
                new ExecutedRoutedEventHandler(OnNew)));

            // Edit command
            CommandBindings.Add(new CommandBinding(CustomCommands.Edit,
                new ExecutedRoutedEventHandler(OnEdit),
                new CanExecuteRoutedEventHandler(CanEdit)));

            // Delete command
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Delete,
                new ExecutedRoutedEventHandler(OnDelete),
                new CanExecuteRoutedEventHandler(CanDelete)));

            // Refresh command
            CommandBindings.Add(new CommandBinding(NavigationCommands.Refresh,
               new ExecutedRoutedEventHandler(OnRefresh)));

            this.Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Detached at once so the flyout subscription below is made only once, even if the
            // control is loaded again.
            Loaded -= OnLoaded;

            // Prevent eventual memory leaks
            Dispatcher.BeginInvoke(new System.Action(() =>
            {
                // Queued at ApplicationIdle priority, so this subscription runs after pending
                // loading work rather than inside the Loaded handler.
                View.Flyout.Collapsed += OnFlyoutCollapsed;
            }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        }

        private void OnFlyoutCollapsed(object sender, RoutedEventArgs e)
        {
            RemoveFlyoutEventListeners(sender as Flyout);
        }

        private void RemoveFlyoutEventListeners(Flyout flyout)
        {
            // Disposes the view model behind the flyout's current content, such as the CountryView
            // placed there by ShowCountryView. Nothing happens when the flyout or its content is
            // null.
            if (flyout?.Content != null)
            {
                ((flyout.Content as FrameworkElement).DataContext as Pos.ViewModels.ViewModelBase).Dispose();
            }
        }

        private void OnEdit(object sender, ExecutedRoutedEventArgs e)
        {
            EditSelectedCountry();
        }

        private void EditSelectedCountry()
        {
            // Get country for editing
            var country = CustomerFacade.Instance.GetCountry(viewModel.SelectedItem.Id);

            // The country shown is the one returned by the facade lookup on the selected item's
            // Id, not the grid item itself.
            ShowCountryView(country);
        }

        private void CanEdit(object sender, CanExecuteRoutedEventArgs e)
        {
            // Edit needs a selection because EditSelectedCountry reads SelectedItem.Id.
            e.CanExecute = viewModel.SelectedItem != null;
        }

        private void OnRefresh(object sender, ExecutedRoutedEventArgs e)
        {
            viewModel.Refresh();
        }

        private void OnDelete(object sender, ExecutedRoutedEventArgs e)
        {
            // The view model deletes its own current selection; CanDelete keeps this command
            // disabled when nothing is selected.
            viewModel.DeleteCountry();
        }

        private void CanDelete(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = viewModel.SelectedItem != null;
        }

        private void OnNew(object sender, ExecutedRoutedEventArgs e)
        {
            ShowCountryView();
        }

        private void ShowCountryView(Country country = null)
        {
            // The New command passes no country, so a fresh one is created here.
            if (country == null)
            {
                country = new Country();
            }

            var countryView = BrinevexContainer.GetInstance<ICountryView>();
            countryView.Country = country;
            // The mode follows the Id: a country loaded by EditSelectedCountry with an Id opens in
            // Edit, and one whose Id is null opens in New.
            countryView.EditMode = country.Id == null ? EditMode.New : EditMode.Edit;

            // OnCountryChanged removes this handler again, so each opened editor is handled for a
            // single save or cancel.
            countryView.CountryChanged += OnCountryChanged;

            // In edit mode the translated title is a format string filled with the country's name.
            var title = country.Id == null ? TranslationService.GetTranslation("Management.Countries.New") : string.Format(TranslationService.GetTranslation("Management.Countries.Country.Edit"), country.Name);

            View.FlyoutContent = countryView;
            View.FlyoutTitle = title;

            // Content and title are set before Show so the flyout opens with the new editor
            // already in place.
            View.Flyout.Show();
        }

        /// <summary>
        /// Handles both save and cancel from the editor; the sender's subscription is removed
        /// first.
        /// </summary>
        void OnCountryChanged(object sender, CountryChangedEventEventArgs e)
        {
            ((ICountryView)sender).CountryChanged -= OnCountryChanged;

            // A canceled edit leaves the list untouched but still hides the flyout below.
            if (!e.IsCanceled)
            {
                // New countries are added and edited ones updated in the view model; in both cases
                // the grid then scrolls to the country.
                if (e.EditMode == EditMode.New)
                {
                    viewModel.AddCountry(e.Country);
                }
                else
                {
                    viewModel.UpdateCountry(e.Country);
                }

                // Scroll into view for adding new countries
                grid.ScrollIntoView(e.Country);
            }

            View.Flyout.Hide();
        }

        public int DisplayIndex
        {
            get
            {
                return 150;
            }
        }

        public string DisplayName
        {
            get
            {
                return _name;
            }
        }

        private static Geometry icon;

        /// <summary>
        /// The icon geometry is parsed once for all instances of the view.
        /// </summary>
        static Countries()
        {
            icon = Geometry.Parse("M17.9,17.39C17.64,16.59 16.89,16 16,16H15V13A1,1 0 0,0 14,12H8V10H10A1,1 0 0,0 11,9V7H13A2,2 0 0,0 15,5V4.59C17.93,5.77 20,8.64 20,12C20,14.08 19.2,15.97 17.9,17.39M11,19.93C7.05,19.44 4,16.08 4,12C4,11.38 4.08,10.78 4.21,10.21L9,15V16A2,2 0 0,0 11,18M12,2A10,10 0 0,0 2,12A10,10 0 0,0 12,22A10,10 0 0,0 22,12A10,10 0 0,0 12,2Z");

            // Frozen, so the one shared Geometry cannot be changed and can be used from any
            // thread.
            icon.Freeze();
        }

        public object Icon
        {
            get
            {
                return icon;
            }
        }

        public void Close()
        {
            // Skipped once the dispatcher is shutting down. Otherwise the editor's view model is
            // disposed and the collapse handler is detached, so the flyout no longer holds this
            // control.
            if (View.Flyout != null && !Dispatcher.HasShutdownStarted)
            {
                RemoveFlyoutEventListeners(View.Flyout);
                View.Flyout.Collapsed -= OnFlyoutCollapsed;
            }

            this.ClearCommandAndInputBindings();

            // Disposes the list's view model; the control should not be used after Close.
            viewModel.Dispose();
        }

        public void Initialize()
        {
        }

        private void OnDataGridRowDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only a left-button double-click on a row that is already selected opens the editor,
            // so SelectedItem is set when EditSelectedCountry reads it.
            if (e.ChangedButton == MouseButton.Left
                && sender is DataGridRow row
                && row.IsSelected)
            {
                // Marked handled so the double-click does not go on to other handlers.
                e.Handled = true;

                EditSelectedCountry();
            }
        }
    }
}
