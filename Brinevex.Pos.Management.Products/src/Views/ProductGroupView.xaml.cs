/*
 * Create/edit form for a product group that combines its own view model with pluggable tabs.
 * Plugins are loaded once in the constructor and kept in a list, and setting Group pushes the same
 * group object into the view model and into every plugin. Save asks each plugin to validate, then
 * lets the view model save, then asks each plugin to save. Only when all of these succeed does it
 * publish ProductGroupChangedEvent and raise ProductGroupChanged. Closing raises
 * ProductGroupChanged with IsCanceled instead, and unloading disposes the view model.
 */
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Core;
using Brinevex.Pos.Management.Products.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Brinevex.Pos.Management.Products.Views
{
    [MapType(typeof(IProductGroupView))]
    public partial class ProductGroupView : UserControl, IProductGroupView, ICreateEditView
    {
        /// <summary>
        /// Filled in the constructor, so it already holds the plugins before any caller can assign
        /// Group.
        /// </summary>
        List<IProductGroupPlugin> plugins;

        /// <summary>
        /// Initializes new instance of <see cref="ProductGroupView"/> class.
        /// </summary>
        public ProductGroupView()
        {
            InitializeComponent();

            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Save, OnSave, CanSave));

            this.Loaded += OnLoaded;
            this.Unloaded += OnUnloaded;

            LoadPlugins();
        }

        private void LoadPlugins()
        {
            var locator = BrinevexContainer.Resolve<ItemsLocator>();

            plugins = locator.GetItems<IProductGroupPlugin>().OrderBy(x => x.DisplayIndex).ToList();

            foreach (var plugin in plugins)
            {
                // A positive DisplayIndex is the tab position, which lets a plugin sit between the
                // built-in tabs; zero or less appends it. Example: with two tabs present, index 1
                // inserts it as the second tab, and index 0 resolves to position 2, the end.
                var index = plugin.DisplayIndex > 0 ? plugin.DisplayIndex : this.productGroupTabControl.Items.Count;

                this.productGroupTabControl.Items.Insert(index, new TabItem() { Header = plugin.DisplayName, Content = plugin });
            }
        }

        private void CanSave(object sender, CanExecuteRoutedEventArgs e)
        {
            // Only the view model's own validity is checked here; plugin validation runs only when
            // Save executes.
            e.CanExecute = this.viewModel.IsValid;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= OnLoaded;

            // Focus lands in the name box with its text selected, so typing replaces the current
            // name.
            Keyboard.Focus(this.tbxName);
            this.tbxName.SelectAll();
            // Pushing the current text into the source runs its validation once at load, so
            // IsValid reflects the initial name before the user types anything.
            this.tbxName.GetBindingExpression(TextBox.TextProperty).UpdateSource();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            this.Unloaded -= OnUnloaded;

            this.viewModel.Dispose();
        }

        private void OnSave(object sender, ExecutedRoutedEventArgs e)
        {
            foreach (var plugin in plugins)
            {
                // Stops at the first failing plugin and shows its message, or a generic translated
                // error if it gives none; nothing is saved.
                if (!plugin.Validate(out var message))
                {
                    this.viewModel.ShowNotification(message ?? TranslationService.GetTranslation("Management.Products.Product.Error.Invalid"), NotificationMessageType.Error);

                    return;
                }
            }

            // Plugins save only after the view model save returns true. If a plugin save fails,
            // the remaining plugins are skipped and no change events are raised, although the view
            // model's save has already run.
            if (this.viewModel.OnSave())
            {
                foreach (var plugin in plugins)
                {
                    if (!plugin.Save())
                    {
                        return;
                    }
                }

                // The aggregator event goes out before the local event, and only the local one
                // also carries the parent group.
                EventAggregator.Instance.GetEvent<ProductGroupChangedEvent>().Publish(new ProductGroupChangedPayload()
                {
                    ProductGroup = this.Group,
                    EditMode = this.EditMode
                });

                this.ProductGroupChanged?.Invoke(this, new ProductGroupChangedEventArgs()
                {
                    ParentGroup = this.viewModel.ParentGroup,
                    ProductGroup = this.Group,
                    EditMode = this.EditMode
                });
            }
        }

        /// <summary>
        /// Occurs when product or service group is changed.
        /// </summary>
        public event EventHandler<ProductGroupChangedEventArgs> ProductGroupChanged;

        /// <summary>
        /// Gets or sets <see cref="Brinevex.Pos.Core.Models.ProductGroup"/> to edit.
        /// </summary>
        public Brinevex.Pos.Core.Models.ProductGroup Group
        {
            get { return this.viewModel.ProductGroup; }
            set
            {
                this.viewModel.ProductGroup = value;

                foreach (var plugin in this.plugins)
                {
                    plugin.ProductGroup = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets available product groups.
        /// </summary>
        public List<ProductGroupViewModel> ProductGroups
        {
            get { return this.viewModel.ProductGroups; }
            set { this.viewModel.ProductGroups = value; }
        }

        /// <summary>
        /// Gets or sets parent group.
        /// </summary>
        public ProductGroupViewModel ParentGroup
        {
            get { return this.viewModel.ParentGroup; }
            set { this.viewModel.ParentGroup = value; }
        }

        /// <summary>
        /// Gets or sets current edit mode.
        /// </summary>
        public EditMode EditMode { get; set; }

        private void OnClose(object sender, RoutedEventArgs e)
        {
            // A canceled close carries only IsCanceled, with no group or edit mode.
            this.ProductGroupChanged?.Invoke(this, new ProductGroupChangedEventArgs
            {
                IsCanceled = true
            });
        }
    }
}
