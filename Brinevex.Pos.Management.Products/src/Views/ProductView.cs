/*
 * Hosts the product add/edit form and coordinates it with its view model and with product plugins.
 * The constructor wires load/unload handlers, the Save command, age and price validation, an
 * optional guided tour, and extra tabs built from plugins. Saving validates every plugin first,
 * then saves the view model, then each plugin, and only then publishes change events and raises
 * ProductChanged. Tax selection changes keep the price minimum and the embedded price/tax plugins
 * in step with the product's selected taxes. Unloading detaches handlers and disposes the view
 * model.
 */
using Brinevex.Pos.Common.Extensions;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Management.Products.ViewModels;
using Brinevex.Wpf.Toolkit.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Brinevex.Common.Text;
using Brinevex.Pos.Facade.Services;
using System.Collections.Specialized;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Wpf.Toolkit.Validators;

namespace Brinevex.Pos.Management.Products.Views
{
    [MapType(typeof(IProductView))]
    public partial class ProductView : UserControl, IProductView
    {
        #region Events

        /// <summary>
        /// Raised after a successful save, and also with IsCanceled set when the form is closed.
        /// </summary>
        public event EventHandler<ProductChangedEventArgs> ProductChanged;

        #endregion

        #region Members

        /// <summary>
        /// Plugins that each become a tab of their own, kept in DisplayIndex order, and both
        /// validated and saved by OnSave.
        /// </summary>
        private List<Pos.Core.IProductPlugin> plugins;
        /// <summary>
        /// Plugins declared inside the price-and-tax panel; they get the current product and tax
        /// list and are validated and saved together with the tab plugins.
        /// </summary>
        private List<IEmbeddedProductPlugin> viewPlugins;
        private GuidedTour tour;
        /// <summary>
        /// Set in OnLoaded; until then SetPriceValidationRule only swaps rules and does not
        /// re-validate the price text.
        /// </summary>
        private bool isLoaded;

        #endregion

        #region Constructor

        public ProductView()
        {
            InitializeComponent();

            if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
            {
                this.Loaded += OnLoaded;
                this.Unloaded += OnUnloaded;

                this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Save, OnSave, CanSave));

                // The tour is built only while the session flag is set; OnTourClosedOrFinished
                // clears the flag.
                if (Session.Get<bool>("GuidedTour.Management.Products.Add"))
                {
                    AddGuidedTour();
                }

                // Removing a tax can lower the minimum price, so the rule is rebuilt on removal;
                // this is needed only when negative prices are forbidden.
                if (!ApplicationData.Instance.AllowNegativePrices)
                {
                    ((INotifyCollectionChanged)this.taxesItemsControl.Items).CollectionChanged += OnTaxCollectionChanged;
                }

                // Binds to the view model in code so the validation rule can be attached: a null
                // age shows as empty text, and every keystroke is checked against the 0–99 range.
                var ageRestrictionBinding = new Binding("Product.AgeRestriction")
                {
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                    TargetNullValue = string.Empty,
                    Source = this.viewModel
                };

                ageRestrictionBinding.ValidationRules.Add(new NumericValidationRule
                {
                    AllowNull = true,
                    Max = 99,
                    Min = 0
                });

                this.tbxAgeRestriction.SetBinding(TextBox.TextProperty, ageRestrictionBinding);

                // Runs in the constructor so the plugin lists exist before the Product setter
                // pushes the product to them.
                LoadProductPlugins();
            }
        }

        #endregion

        #region Methods

        private void OnTaxCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                SetPriceValidationRule();
            }
        }

        private void LoadProductPlugins()
        {
            var itemsLocator = BrinevexContainer.Resolve<ItemsLocator>();

            this.plugins = itemsLocator.GetItems<Pos.Core.IProductPlugin>().OrderBy(x => x.DisplayIndex).ToList();

            foreach (var plugin in this.plugins)
            {
                // Plugins with a positive DisplayIndex that fits are inserted at that position,
                // and all others are appended. With 3 tabs, DisplayIndex 2 inserts at 2, while
                // DisplayIndex 0 or 5 appends at 3.
                var tabIndex = plugin.DisplayIndex > 0 && this.productTabControl.Items.Count >= plugin.DisplayIndex
                    ? plugin.DisplayIndex : this.productTabControl.Items.Count;

                this.productTabControl.Items.Insert(tabIndex, new TabItem()
                {
                    Header = plugin.DisplayName,
                    Content = plugin
                });
            }

            // Every item in the price-and-tax panel must implement IEmbeddedProductPlugin, or the
            // cast fails.
            this.viewPlugins = this.productPriceAndTaxPlugins.Items.Cast<IEmbeddedProductPlugin>().ToList();
        }

        private void AddGuidedTour()
        {
            this.tour = new GuidedTour
            {
                Context = "GuidedTour.Management.Products.Add"
            };

            tour.Closed += OnTourClosedOrFinished;
            tour.Finished += OnTourClosedOrFinished;

            tour.Items = new[]
            {
                new GuidedTourItem
                {
                    Target = tbxName,
                    Placement = GuidedTourItem.ItemPlacement.Bottom,
                    Content = TranslationService.GetTranslation("Management.Products.Guide.Add.Name.Content"),
                    Title = TranslationService.GetTranslation("Management.Products.Guide.Add.Name.Title")
                },
                new GuidedTourItem
                {
                    Target = tabItemPrice,
                    Placement = GuidedTourItem.ItemPlacement.Top,
                    Content = TranslationService.GetTranslation("Management.Products.Guide.Add.Prices.Content"),
                    Title = TranslationService.GetTranslation("Management.Products.Guide.Add.Prices.Title")
                },
                new GuidedTourItem
                {
                    Target = tbPrice,
                    AutoFocus = true,
                    Placement = GuidedTourItem.ItemPlacement.Bottom,
                    Content = TranslationService.GetTranslation("Management.Products.Guide.Add.Prices.SalePrice.Content"),
                    Title = TranslationService.GetTranslation("Management.Products.Guide.Add.Prices.SalePrice.Title")
                },
                new GuidedTourItem
                {
                    Target = btnSave,
                    Placement = GuidedTourItem.ItemPlacement.Bottom,
                    Content = TranslationService.GetTranslation("Management.Products.Guide.Add.Save.Content"),
                    Title = TranslationService.GetTranslation("Management.Products.Guide.Add.Save.Title")
                }
            };

            this.ContentGrid.Children.Add(tour);
        }

        /// <summary>
        /// Closing and finishing both end the tour for this session and store an application
        /// property for it, but only a tour that was not cancelled publishes the finished event.
        /// </summary>
        private void OnTourClosedOrFinished(object sender, RoutedEventArgs e)
        {
            Session.Set("GuidedTour.Management.Products.Add", false);

            BrinevexContainer.Resolve<IApplicationService>().AddProperty(new Pos.Core.Models.ApplicationProperty("GuidedTour.Management.Products.Add", "1"));

            var guidedTour = (e.Source as GuidedTour);

            if (!guidedTour.IsCanceled)
            {
                RaiseAddProductTourFinishedEvent();
            }
        }

        private static void RaiseAddProductTourFinishedEvent()
        {
            EventAggregator.Instance.GetEvent<GuidedTourFinishedEvent>()
                .Publish(new GuidedTourPayload("GuidedTour.Management.Products.Add"));
        }

        #endregion

        #region Event handling

        void CanSave(object sender, CanExecuteRoutedEventArgs e)
        {
            // Save is also blocked while any binding in the view reports a validation error, such
            // as an age outside 0–99 or a price below its minimum.
            e.CanExecute = this.viewModel.IsValid && !this.HasValidationErrors();
        }

        /// <summary>
        /// Detaches the tour and tax handlers and disposes the view model, so the view cannot be
        /// reused after it is unloaded.
        /// </summary>
        void OnUnloaded(object sender, RoutedEventArgs e)
        {
            this.Unloaded -= OnUnloaded;

            if (this.tour != null)
            {
                tour.Closed -= OnTourClosedOrFinished;
                tour.Finished -= OnTourClosedOrFinished;
            }

            ((INotifyCollectionChanged)this.taxesItemsControl.Items).CollectionChanged -= OnTaxCollectionChanged;

            this.viewModel.Dispose();
        }

        void OnSave(object sender, ExecutedRoutedEventArgs e)
        {
            // Publishes the tour-finished event when Save is triggered while the tour flag is
            // still set and the save button does not have focus.
            if (!this.btnSave.IsFocused && Session.Get<bool>("GuidedTour.Management.Products.Add"))
            {
                RaiseAddProductTourFinishedEvent();
            }

            // All plugins are validated before anything is saved, and the first failure shows its
            // message, or a generic one, and stops the save.
            foreach (var plugin in this.plugins.Where(x => x is IValidatedProductPlugin))
            {
                if (!((IValidatedProductPlugin)plugin).Validate(out string message))
                {
                    this.viewModel.ShowNotification(message ?? TranslationService.GetTranslation("Management.Products.Product.Error.Invalid"), NotificationMessageType.Error);
                    return;
                }
            }

            foreach (var plugin in this.viewPlugins)
            {
                var validationResult = plugin.Validate();

                if (validationResult?.IsValid != true)
                {
                    this.viewModel.ShowNotification(validationResult?.Error ?? TranslationService.GetTranslation("Management.Products.Product.Error.Invalid"), NotificationMessageType.Error);

                    return;
                }
            }

            // The view model saves first, then each plugin in order. A plugin returning false ends
            // the method before any event is published or ProductChanged is raised.
            if (this.viewModel.Save())
            {
                foreach (var plugin in this.plugins)
                {
                    if (!plugin.Save())
                    {
                        return;
                    }
                }

                foreach (var plugin in this.viewPlugins)
                {
                    if (!plugin.Save())
                    {
                        return;
                    }
                }

                EventAggregator.Instance.GetEvent<ProductChangedEvent>()
                    .Publish(new ProductChangedPayload
                    {
                        Product = this.Product,
                        EditMode = this.EditMode
                    });

                // A cost-price event is published only when editing, never when adding, and only
                // if the view model reports that the cost price changed.
                if (this.EditMode == EditMode.Edit && this.viewModel.IsCostPriceChanged)
                {
                    EventAggregator.Instance.GetEvent<CostPriceChangedEvent>().Publish(new CostPricePayload(this.Product));
                }

                ProductChanged?.Invoke(this, new ProductChangedEventArgs
                {
                    Product = this.viewModel.Product,
                    EditMode = this.EditMode,
                    ProductGroupViewModel = this.viewModel.ProductGroup
                });
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Runs once: the handler unsubscribes itself.
            this.Loaded -= OnLoaded;

            Keyboard.Focus(tbxName);
            this.tbxName.SelectAll();

            // Set before SetPriceValidationRule so that the rule applied here re-validates the
            // price already shown.
            isLoaded = true;

            SetPriceValidationRule();

            this.viewModel.IsLoaded = true;
        }

        private void OnClose(object sender, RoutedEventArgs e)
        {
            // EditMode is left at its default, so listeners should check IsCanceled first.
            this.ProductChanged?.Invoke(this, new ProductChangedEventArgs
            {
                Product = this.viewModel.Product,
                IsCanceled = true
            });
        }

        private void OnKitchenNoteKeyDown(object sender, KeyEventArgs e)
        {
            // Enter with non-blank text adds the comment. Handled stops the key from being
            // processed further; blank text falls through to normal key handling.
            if (e.Key == Key.Return && !String.IsNullOrWhiteSpace(this.tbComment.Text))
            {
                this.viewModel.AddComment.Execute(this.tbComment.Text);

                e.Handled = true;
            }
        }

        private void OnTaxChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!ApplicationData.Instance.AllowNegativePrices)
            {
                SetPriceValidationRule();
            }

            NotifyTaxPlugins();

            // Adding tax to item in item list included removing tax first, so intercept
            // the removed value and apply it in list too
            if (e.RemovedItems.Count > 0 && e.AddedItems.Count > 0)
            {
                // The changed ComboBox's DataContext locates its row container, and from that the
                // row's position in ProductTaxes.
                var dependencyObj = this.taxesItemsControl.ItemContainerGenerator.ContainerFromItem((e.OriginalSource as ComboBox).DataContext);

                var index = this.taxesItemsControl.ItemContainerGenerator.IndexFromContainer(dependencyObj);

                // This branch runs only when a previous selection was replaced by a new one.
                if (index >= 0)
                {
                    // Stores a clone so that the edited row does not share the Tax instance from
                    // the selection list.
                    this.viewModel.ProductTaxes[index] = new EditProductViewModel.TaxItem((e.AddedItems[0] as Tax).Clone() as Tax);
                }
            }
        }

        private void OnTaxRemoved(object sender, RoutedEventArgs e)
        {
            // Defer until the tax list has been refreshed
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Runs at Loaded priority so the selected taxes are read after the removal has
                // reached the list.
                NotifyTaxPlugins();
            }), System.Windows.Threading.DispatcherPriority.Loaded);
        }

        private void NotifyTaxPlugins()
        {
            // With no embedded plugins, the product's tax list is left untouched.
            if (this.viewPlugins.Any())
            {
                // Rebuilds the product's taxes from the current selection, then hands the product
                // to each plugin again so they can react to the new taxes.
                viewModel.Product.Taxes = new TaxList(this.viewModel.GetSelectedTaxes());

                foreach (var plugin in this.viewPlugins)
                {
                    plugin.Product = this.viewModel.Product;
                }
            }
        }

        private void OnTaxInclusivePriceChanged(object sender, RoutedEventArgs e)
        {
            if (!ApplicationData.Instance.AllowNegativePrices)
            {
                SetPriceValidationRule();
            }
        }

        #endregion


        #region Price validation
        private void SetPriceValidationRule()
        {
            var binding = BindingOperations.GetBinding(this.tbPrice, TextBox.TextProperty);
            // Existing rules are always cleared, so when negative prices are allowed the price
            // field has no numeric rule at all.
            binding.ValidationRules.Clear();

            if (!ApplicationData.Instance.AllowNegativePrices)
            {
                decimal minValue = 0;

                if (this.viewModel.Product.IsTaxInclusivePrice)
                {
                    // For tax-inclusive prices the minimum is the sum of the rates of the selected
                    // fixed taxes. Selected fixed taxes of 0.5 and 1.0 give a minimum of 1.5;
                    // percentage taxes add nothing.
                    minValue = this.viewModel.Taxes.Where(x => this.viewModel.ProductTaxes.Any(i => i.Id.Equals(x.Id)) && x.IsFixed).Sum(x => x.Rate);
                }

                binding.ValidationRules.Add(new NumericValidationRule { Min = minValue });

                if (isLoaded)
                {
                    // Pushes the current text through the new rule so an existing price that now
                    // violates it is flagged at once.
                    BindingOperations.GetBindingExpression(this.tbPrice, TextBox.TextProperty)?.UpdateSource();
                }
            }
        }
        #endregion

        #region IProductView implementation

        public EditMode EditMode { get; set; }
        public Product Product
        {
            get
            {
                return viewModel.Product;
            }
            set
            {
                // Assigning a product passes it to both plugin groups as well as the view model.
                viewModel.Product = value;

                SetPluginsProduct(value);
            }
        }

        private void SetPluginsProduct(Product product)
        {
            // Set product plugins
            foreach (var plugin in this.plugins)
            {
                plugin.Product = product;
            }

            // Set view plugins
            foreach (var plugin in this.productPriceAndTaxPlugins.Items.Cast<IEmbeddedProductPlugin>())
            {
                plugin.Product = product;
            }
        }

        /// <summary>
        /// ParentGroup and ProductGroups pass straight through to the view model.
        /// </summary>
        public ProductGroupViewModel ParentGroup
        {
            get
            {
                return viewModel.ProductGroup;
            }
            set
            {
                viewModel.ProductGroup = value;
            }
        }
        public List<ProductGroupViewModel> ProductGroups
        {
            get
            {
                return viewModel.ProductGroups;
            }
            set
            {
                viewModel.ProductGroups = value;
            }
        }

        #endregion
    }
}
