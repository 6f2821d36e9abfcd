/*
 * Editor for one customer, with extra tabs supplied by plugins and embedded payment-terms plugins.
 * The constructor gathers ICustomerPlugin items sorted by DisplayIndex and adds a tab for each.
 * The Customer setter hands the customer to the view model and to every plugin. Saving runs the
 * plugin pre-save hooks, validates the customer and then each embedded plugin, and asks the user
 * when validation fails. It then saves the view model, the tab plugins and the embedded plugins in
 * that order, raising CustomerChanged only if all succeed. A guided tour is shown for new
 * customers while a session flag is set.
 */
using Brinevex.Common.Text;
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Core.Validation;
using Brinevex.Pos.Facade.Services;
using Brinevex.Wpf.Toolkit.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Brinevex.Pos.Management.Customers.Views
{
    /// <summary>
    /// Interaction logic for CustomerView.xaml
    /// </summary>    
    [MapType(typeof(ICustomerView))]
    public partial class CustomerView : UserControl, ICustomerView
    {
        /// <summary>
        /// Filled in the constructor; OnSave and the Customer setter both iterate it.
        /// </summary>
        List<ICustomerPlugin> plugins;

        GuidedTour tour;

        public CustomerView()
        {
            InitializeComponent();

            this.Loaded += OnLoaded;
            this.Unloaded += OnUnloaded;

            // Save command
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Save,
                new ExecutedRoutedEventHandler(OnSave),
                new CanExecuteRoutedEventHandler(CanSave)));

            LoadCustomerPlugins();
        }

        private void LoadCustomerPlugins()
        {
            var itemsLocator = BrinevexContainer.Resolve<ItemsLocator>();

            // Sorted by DisplayIndex, so the tabs appear in that order.
            plugins = itemsLocator.GetItems<ICustomerPlugin>().OrderBy(x => x.DisplayIndex).ToList();

            // Build ui for each plugin view
            int index = 1;
            foreach (var plugin in plugins)
            {
                // Insertion starts at position 1, so plugin tabs follow the first existing tab.
                // For example, plugins with DisplayIndex 20 and 10 end up at positions 1 (the 10)
                // and 2 (the 20).
                tabControlCustomer.Items.Insert(index, new TabItem() { Header = plugin.DisplayName, Content = plugin });

                index++;
            }
        }

        private void AddGuidedTour()
        {
            // Presentations
            tour = new GuidedTour()
            {
                Context = "GuidedTour.Management.Customers.Add"
            };

            // Closing and finishing share one handler; it tells them apart through IsCanceled.
            tour.Closed += OnTourClosedOrFinished;
            tour.Finished += OnTourClosedOrFinished;

            tour.Items = new GuidedTourItem[]
            {
                new GuidedTourItem()
                {
                    Target = tbxName,
                    Placement = GuidedTourItem.ItemPlacement.Bottom,
                    Content = TranslationService.GetTranslation("Management.Customers.Guide.Add.Name.Content"),
                    Title = TranslationService.GetTranslation("Management.Customers.Guide.Add.Name.Title")
                },new GuidedTourItem()
                {
                    Target = btnSave,
                    Placement = GuidedTourItem.ItemPlacement.Bottom,
                    Content = TranslationService.GetTranslation("Management.Customers.Guide.Add.Save.Content"),
                    Title = TranslationService.GetTranslation("Management.Customers.Guide.Add.Save.Title")
                }
            };

            ContentGrid.Children.Add(tour);
        }

        private void OnTourClosedOrFinished(object sender, RoutedEventArgs e)
        {
            // Clears the session flag that OnLoaded checks and records an application property for
            // the same tour. Either way the tour ends, it is not offered again in this session.
            Session.Set("GuidedTour.Management.Customers.Add", false);
            BrinevexContainer.Resolve<IApplicationService>().AddProperty(new ApplicationProperty("GuidedTour.Management.Customers.Add", "1"));

            // Only a tour that was not canceled publishes the finished event.
            if (!(e.Source as GuidedTour).IsCanceled)
            {
                RaiseTourFinishedEvent();
            }
        }

        private static void RaiseTourFinishedEvent()
        {
            EventAggregator.Instance.GetEvent<GuidedTourFinishedEvent>()
                .Publish(new GuidedTourPayload("GuidedTour.Management.Customers.Add"));
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Loaded -= OnLoaded;

            tbxName.Focus();
            tbxName.SelectAll();

            // The tour is added only for a customer without an Id, and only while the session flag
            // is true.
            if (Session.Get<bool>("GuidedTour.Management.Customers.Add") && viewModel.Customer?.Id == null)
            {
                AddGuidedTour();
            }
        }

        private void CanSave(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = viewModel.IsValid;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            Unloaded -= OnUnloaded;

            viewModel.Dispose();
        }

        public event EventHandler<CustomerChangedEventArgs> CustomerChanged;

        private void OnSave(object sender, ExecutedRoutedEventArgs e)
        {
            foreach (var plugin in plugins)
            {
                plugin.OnBeforeSave();
            }

            // Stays true when validation passes; otherwise it takes the dialog's answer, which may
            // be true, false or null.
            bool? shouldContinue = true;

            var validationResult = ModelValidator.Validate<Customer>(viewModel.Customer);

            if (validationResult.IsValid)
            {
                // Embedded plugins are checked only when the customer itself is valid. Each is
                // given the current customer first, and the loop stops at the first failure, so
                // its message is the one shown.
                foreach (var plugin in paymentTermsPluginPresenter.Items.Cast<IEmbeddedCustomerPlugin>())
                {
                    plugin.Customer = viewModel.Customer;
                    validationResult = plugin.Validate();
                    if (!validationResult.IsValid)
                    {
                        break;
                    }
                }
            }

            if (!validationResult.IsValid)
            {
                // Ignorable errors ask a Yes/No/Cancel question. Other errors show an OK warning
                // with the translated try-again text appended.
                shouldContinue = viewModel.ShowDialog(validationResult.CanIgnore ? validationResult.Message : validationResult.Message + "\n\n" + TranslationService.GetTranslation("Validations.InvalidValue.TryAgain"), validationResult.Error,
                    validationResult.CanIgnore ? MessageBoxButton.YesNoCancel : MessageBoxButton.OK,
                    validationResult.CanIgnore ? DialogType.Question : DialogType.Warning);

                // A non-ignorable error, or a null answer, stops here without saving. A false
                // answer falls through to CancelSaveAndClose below.
                if (!validationResult.CanIgnore || shouldContinue == null)
                {
                    return;
                }
            }

            if (shouldContinue == true)
            {
                // Each stage runs only if the one before it succeeded. The tab plugins stop at the
                // first failed save.
                var result = viewModel.OnSave();

                if (result)
                {
                    foreach (var plugin in plugins)
                    {
                        result = plugin.Save();

                        if (!result)
                        {
                            break;
                        }
                    }

                    foreach (var plugin in paymentTermsPluginPresenter.Items.Cast<IEmbeddedCustomerPlugin>())
                    {
                        // The result && guard keeps embedded plugins from saving after an earlier
                        // failure.
                        result = result && plugin.Save();

                        if (!result)
                        {
                            break;
                        }
                    }
                }

                if (result)
                {
                    // Raised only when the view model and all plugins saved.
                    this.CustomerChanged?.Invoke(this, new CustomerChangedEventArgs() { IsCanceled = false, Customer = viewModel.Customer, Mode = this.EditMode });
                }
            }
            else
            {
                CancelSaveAndClose();
            }

            // While the tour flag is set, a save made while the Save button does not have focus
            // also publishes the tour-finished event.
            if (!btnSave.IsFocused && Session.Get<bool>("GuidedTour.Management.Customers.Add"))
            {
                RaiseTourFinishedEvent();
            }
        }

        public Customer Customer
        {
            set
            {
                // Plugins are already loaded by the constructor, so every tab and embedded plugin
                // receives the same customer as the view model.
                viewModel.Customer = value;

                foreach (var plugin in plugins)
                {
                    plugin.Customer = value;
                }

                foreach (var plugin in paymentTermsPluginPresenter.Items.Cast<IEmbeddedCustomerPlugin>())
                {
                    plugin.Customer = value;
                }
            }
        }

        /// <summary>
        /// Set by the caller and only echoed back in CustomerChanged.
        /// </summary>
        public EditMode EditMode { get; set; }

        private void OnClose(object sender, RoutedEventArgs e)
        {
            CancelSaveAndClose();
        }

        private void CancelSaveAndClose()
        {
            // A canceled event carries no customer and leaves the mode at its default.
            this.CustomerChanged?.Invoke(this, new CustomerChangedEventArgs() { IsCanceled = true });
        }
    }
}
