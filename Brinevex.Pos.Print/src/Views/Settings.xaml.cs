/*
 * Builds the print settings page as a host for plugins. At construction it resolves embedded
 * settings plugins and printer settings plugins from the container and turns each into a tab,
 * ordered by DisplayIndex. Save validates the printer selection plugins, writes every printer
 * selection through the printer provider service, then saves the view model and, if that succeeds,
 * each plugin. A row's "..." button loads that row's configuration into the view model and opens a
 * flyout whose printer settings tabs are enabled against the configuration key. A one-shot guided
 * tour points at a settings button when no printer was chosen at load time.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Brinevex.Pos.Print.ViewModels;
using Brinevex.Wpf.Toolkit.Controls;
using Brinevex.Modularity;
using System;
using System.Windows.Threading;
using Brinevex.Pos.Print;
using Brinevex.Pos.Facade.Services;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Common.Text;
using Brinevex.Pos.Common;

namespace Brinevex.Pos.Print.Views
{
    public partial class Settings : UserControl, ISettingsPlugin
    {
        /// <summary>
        /// Static, so one converter instance serves the visibility binding of every printer
        /// settings tab.
        /// </summary>
        private static BooleanToVisibilityConverter booleanToVisibilityConverter = new BooleanToVisibilityConverter();

        List<IEmbeddedSettingsPlugin> plugins;
        List<IPrinterSettingsPlugin> printerSettingPlugins;
        /// <summary>
        /// Set after the first load and cleared by the first printer selection change, so the tour
        /// is shown at most once per control.
        /// </summary>
        private bool shouldDisplayGuidedTour = false;

        public Settings()
        {
            this.InitializeComponent();

            // In the designer no plugins are loaded and no Loaded handler is attached, so only the
            // XAML is rendered.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                LoadPlugins();

                this.Loaded += OnLoaded;
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing makes the check run only on the first Loaded, even if the control is
            // loaded again.
            this.Loaded -= OnLoaded;

            // This is kind of a hack. We should show message at first load of this settings only
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                // Queued at Input priority, which is lower than DataBind and Render, so the
                // presenter's bound items are in place before the check reads them.
                AddSettingsGuidedTourOfRequired();
            }), DispatcherPriority.Input);
        }

        private void AddSettingsGuidedTourOfRequired()
        {
            // True only when no provider has a printer name. With two providers both empty, or
            // with no providers at all, Any is false and the tour is armed.
            shouldDisplayGuidedTour = !this.printerSettingsPluginPresenter.Items.Cast<IPrinterSelectionProvider>().Any(x => !string.IsNullOrEmpty(x.Configuration.Selection.PrinterName));
        }

        private void LoadPlugins()
        {
            // Each plugin becomes both the header source and the content of its own tab, in
            // ascending DisplayIndex.
            plugins = BrinevexContainer.Resolve<ItemsLocator>().GetItems<IEmbeddedSettingsPlugin>("PrintSettings").OrderBy(x => x.DisplayIndex).ToList();

            plugins.ForEach(x =>
            {
                tabControlPrint.Items.Add(new TabItem() { Header = x.DisplayName, Content = x });
            });

            // Same lookup under the "PrinterSettings" key; each is inserted into the flyout's tab
            // control rather than appended.
            printerSettingPlugins = BrinevexContainer.Resolve<ItemsLocator>().GetItems<IPrinterSettingsPlugin>("PrinterSettings").OrderBy(x => x.DisplayIndex).ToList();

            printerSettingPlugins.ForEach(x =>
            {
                AddPrinterSettingsTab(x);
            });
        }

        private void AddPrinterSettingsTab(IVisualPlugin x)
        {
            // Needs the tab control to already hold at least one item. Inserting at Count - 1
            // keeps the existing last tab last while preserving plugin order: with tab P, adding A
            // gives A,P, then adding B gives A,B,P.
            var item = new TabItem() { Header = x.DisplayName, Content = x };

            // Insert before the last item which is the pos printer setttings
            tabControlPrinterSettings.Items.Insert(tabControlPrinterSettings.Items.Count - 1, item);

            // The binding has no explicit source, so it resolves against the tab's inherited
            // DataContext. A false SelectionHandlesCashDrawer collapses the tab.
            item.SetBinding(UIElement.VisibilityProperty, new Binding("SelectionHandlesCashDrawer") { Converter = booleanToVisibilityConverter });
        }

        public int DisplayIndex { get; private set; }
        public string DisplayName
        {
            // Translated on every read rather than cached.
            get { return TranslationService.GetTranslation("Settings.Print"); }
        }

        public bool IsRestartRequired { get; }
        public bool IsDataConnectionChanged { get; }
        public bool AllowSaveAfterDataConnectionChange { get; }

        public void Initialize()
        {
        }

        public void Close()
        {
            // Null when LoadPlugins never ran, as in design mode.
            if (plugins != null)
            {
                plugins.ForEach(x =>
                {
                    x.Close();
                });
            }

            ((PrintSettingsViewModel)this.DataContext).Dispose();
        }

        public bool Save()
        {
            // The first failing plugin shows its message and stops Save before anything is
            // written.
            foreach (var plugin in pluginPresenterPrinterSelection.Items.Cast<IPrinterSelectionPlugin>())
            {
                if (!plugin.Validate(out var message))
                {
                    viewModel.ShowNotification(message, Core.NotificationMessageType.Error);
                    return false;
                }
            }

            var printerProviderInterface = BrinevexContainer.Resolve<IPrinterProviderService>();

            // Save printer settings - text printers
            if (printerProviderInterface != null)
            {
                // Covers the selection of each provider row and of every configuration of every
                // selection plugin.
                foreach (var provider in GetPrintSelectionFromPlugins())
                {
                    // For example, a selection with IsEnabled true and an empty PrinterName is
                    // saved with IsEnabled false.
                    if (provider.IsEnabled && string.IsNullOrEmpty(provider.PrinterName))
                    {
                        // Dissable of no printer is selected
                        provider.IsEnabled = false;
                    }

                    printerProviderInterface.SaveSelection(provider);
                }
            }

            // The provider selections above are already written whether or not this returns true.
            // Only the plugin saves depend on it.
            if (viewModel.Save())
            {
                plugins.ForEach(x =>
                {
                    x.Save();
                });

                foreach (var plugin in pluginPresenterPrinterSelection.Items.Cast<IPrinterSelectionPlugin>())
                {
                    plugin.Save();
                }

                return true;
            }

            return false;
        }

        private void OnBeforeItemsSource(object sender, RoutedEventArgs e)
        {
            var itemsSource = e as PluginPresenter.PluginSourceRoutedEventArgs;

            // Reorders the presenter's items by provider DisplayIndex before they are shown. Every
            // item must be an IPrinterSelectionProvider.
            itemsSource.Items = itemsSource.Items.OrderBy(x => ((IPrinterSelectionProvider)x).DisplayIndex).ToList();
        }

        private void OnFlyoutExpanding(object sender, RoutedEventArgs e)
        {
            // Each opening of the flyout starts on the first tab.
            tabControlPrinterSettings.SelectedIndex = 0;
           
            foreach (var tabItem in tabControlPrinterSettings.Items.Cast<TabItem>().Where(x => x.Content is IPrinterSettingsPlugin))
            {
                var plugin = tabItem.Content as IPrinterSettingsPlugin;

                // If no key is defined - it's always visible
                var isVisible = string.IsNullOrEmpty(plugin.RestrictVisibilityToSelectionKey) || plugin.RestrictVisibilityToSelectionKey == viewModel.Configuration.Key;

                // The tab and its content are enabled only when the plugin has no restriction key
                // or its key equals the current configuration's Key. For example, key "A" against
                // configuration key "B" disables the tab.
                tabItem.IsEnabled = (tabItem.Content as FrameworkElement).IsEnabled = isVisible;
            }
        }

        private void OnPrinterTypeChanged(object sender, SelectionChangedEventArgs e)
        {
            // A printer type change also returns the flyout to its first tab.
            tabControlPrinterSettings.SelectedIndex = 0;
        }

        /// <summary>
        /// The "..." of a printer row, a provider's or a selection plugin's (a print station's),
        /// opens the printer settings of that row's selection.
        /// </summary>
        private void OnPrinterSettings(object sender, RoutedEventArgs e)
        {
            // The clicked element's DataContext is the row: either a provider, whose Configuration
            // is taken, or a PosPrinterSelectionConfiguration used as is.
            var row = ((FrameworkElement)e.OriginalSource).DataContext;
            var configuration = (row as IPrinterSelectionProvider)?.Configuration ?? row as PosPrinterSelectionConfiguration;

            // Clicks from anything other than a button, or on rows that give no configuration, are
            // ignored.
            if (e.OriginalSource is Button && configuration != null)
            {
                viewModel.Configuration = configuration;
                flyout.Show();
            }
        }

        private void OnPrinterSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (shouldDisplayGuidedTour)
            {
                shouldDisplayGuidedTour = false;

                 // The ComboBox's DataContext is the provider item, which leads to its generated
                 // container and then to the named button inside its template.
                 var container = printerSettingsPluginPresenter.ItemContainerGenerator.ContainerFromItem((sender as ComboBox).DataContext) as ContentPresenter;
                var settingsButton = container.ContentTemplate.FindName("btnPrinterSettings", container) as Button;

                if (settingsButton != null)
                {
                    var guidedTour = new GuidedTour();

                    guidedTour.Items = new[]
                    {
                        new GuidedTourItem
                        {
                            Title = TranslationService.GetTranslation("Settings.Print.PrinterSelection.Tour.Title"),
                            Content = TranslationService.GetTranslation("Settings.Print.PrinterSelection.Tour.Content"),
                            Placement = GuidedTourItem.ItemPlacement.Top,
                            Target = settingsButton
                        }
                    };

                    // Adding the tour to contentGrid is what displays it over the target button.
                    contentGrid.Children.Add(guidedTour);
                }
            }
        }

        private void OnBeforeItemsSourcePrintSelection(object sender, RoutedEventArgs e)
        {
            var itemsSource = e as PluginPresenter.PluginSourceRoutedEventArgs;

            Console.WriteLine(itemsSource.Items);
        }

        private IEnumerable<PosPrinterSelection> GetPrintSelectionFromPlugins()
        {
            // Yields lazily, provider selections first and then selection plugin configurations,
            // so it is evaluated during Save's loop.
            foreach (var item in printerSettingsPluginPresenter.Items.Cast<IPrinterSelectionProvider>())
            {
                yield return item.Configuration.Selection;
            }

            foreach (var item in pluginPresenterPrinterSelection.Items.Cast<IPrinterSelectionPlugin>().SelectMany(x => x.Configurations))
            {
                yield return item.Selection;
            }
        }
    }
}
