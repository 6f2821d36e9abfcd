/*
 * Settings page. On load it places four built-in settings pages ahead of the view model's existing
 * items and appends license and about pages. Each page then goes into the tab control, and the
 * settings panels in its logical tree are added to Partials. Save shows a wait cursor and closes
 * only when the view model's Save succeeds, while Close leaves without saving. Unloading disposes
 * the view model.
 */
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Presentation.Views.Partials.Settings;
using Brinevex.Pos.ViewModels;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WpfControls = System.Windows.Controls;

namespace Brinevex.Pos.Presentation.Views
{
    /// <summary>
    /// Interaction logic for Settings.xaml
    /// </summary>
    public partial class Settings : BrinevexPage
    {
        private SettingsViewModel ViewModel => this.DataContext as SettingsViewModel;

        /// <summary>
        /// Constructor
        /// </summary>
        public Settings()
        {
            InitializeComponent();

            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Save, OnSave));
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Close, OnClose));
        }

        protected override void OnPageLoaded()
        {
            // Inserting at 0 to 3 puts the built-in pages in this order ahead of items already in
            // the list, and license and about go last.
            ViewModel.Items.Insert(0, new BasicSettings());
            ViewModel.Items.Insert(1, new OrderSettings());
            ViewModel.Items.Insert(2, new ProductsSettings());
            ViewModel.Items.Insert(3, new DocumentsSettings());

            ViewModel.Items.Add(new LicenseInfoView());
            ViewModel.Items.Add(new About());

            // The typed foreach casts each item, so an item that is not an ISettingsPlugin throws.
            foreach (ISettingsPlugin item in viewModel.Items)
            {
                this.mainTabControl.Items.Add(item);
                this.ViewModel.Partials.AddRange(PartialsOf(item));
            }
        }

        /// <summary>
        /// Leaving the page closes its settings pages, whose view models release what they hold
        /// (the print settings' printer test).
        /// </summary>
        protected override void OnPageUnloaded()
        {
            base.OnPageUnloaded();

            ViewModel.Dispose();
        }

        /// <summary>
        /// The settings panels that the plugin presenters of a page hold, the ones the user edits.
        /// </summary>
        private static IEnumerable<ISettingsPartialPlugin> PartialsOf(object element)
        {
            // A PluginPresenter gives its partial items and is not searched further, another
            // DependencyObject is searched through its logical children, and anything else, such
            // as a text child, gives nothing.
            return element is PluginPresenter presenter ? presenter.Items.OfType<ISettingsPartialPlugin>()
                : element is DependencyObject parent ? LogicalTreeHelper.GetChildren(parent).Cast<object>().SelectMany(PartialsOf) : Enumerable.Empty<ISettingsPartialPlugin>();
        }

        private void OnSave(object sender, ExecutedRoutedEventArgs e)
        {
            // The finally block restores the arrow cursor even if Save throws.
            this.Cursor = Cursors.Wait;

            try
            {
                // When Save returns false, the page stays open.
                if (this.viewModel.Save())
                {
                    base.Close(false);
                }
            }
            finally
            {
                this.Cursor = Cursors.Arrow;
            }
        }

        private void OnClose(object sender, ExecutedRoutedEventArgs e)
        {
            base.Close(false);
        }

        private void OnTabControlSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles up from nested selectors inside the pages, so only the main
            // tab control's own changes hide the keyboard.
            if (e.OriginalSource == this.mainTabControl)
            {
                EventAggregator.Instance.GetEvent<KeyboardEvent>().Publish(new KeyboardVisibilityPayload(false));
            }
        }
    }
}
