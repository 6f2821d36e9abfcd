/*
 * Edits one document item in a flyout, with extra plugin panels, and reports the result to its
 * host through DocumentItemChanged. The constructor puts the item in the view model, binds the
 * Save command, then gives each plugin its stored value and the item. Saving gathers plugin values
 * into an extra-data dictionary sent with the item and edit mode, while closing sends a canceled
 * event. On first load the view focuses the quantity box and drops price validation when negative
 * prices are allowed. It may also start a guided tour, and closing that tour is recorded both in
 * the session and as a persisted application property.
 */
using Brinevex.Pos.Management.Documents.Events;
using Brinevex.Common.Logging;
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common.Extensions;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Services;
using Brinevex.Pos.Management.Documents.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Brinevex.Pos.Management.Documents.Views.Partials
{
    /// <summary>
    /// Interaction logic for EditDocumentItemView.xaml
    /// </summary>
    public partial class EditDocumentItemView : Brinevex.Pos.Management.Core.IDocumentPropertyEditor
    {
        private EditMode editMode;

        private Dictionary<string, object> extraData;
        private List<IDocumentItemPlugin> _plugins;

        /// <summary>
        /// Plugins are resolved from the container on first use and then cached, so LoadPlugins,
        /// the presenter and RaiseSavedEvent all work on the same instances.
        /// </summary>
        private List<IDocumentItemPlugin> Plugins => _plugins ?? (_plugins = BrinevexContainer.Resolve<ItemsLocator>().GetItems<IDocumentItemPlugin>().ToList());
        private static readonly ILogger logger = LoggerFactory.GetLogger(typeof(EditDocumentItemView));

        private Document document;

        public EditDocumentItemView(DocumentItem item, Document document, EditMode mode, Dictionary<string, object> extraData = null)
        {
            InitializeComponent();

            this.document = document;
            this.editMode = mode;
            this.extraData = extraData;

            viewModel.Item = item;
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Save, OnSaveExecuted, CanSave));

            LoadPlugins();
        }

        private void LoadPlugins()
        {
            foreach (var plugin in Plugins)
            {
                // A plugin's stored value is looked up by the namespace of its runtime type, and a
                // null extraData or a missing key leaves its Value untouched.
                if (extraData?.TryGetValue(plugin.GetType().Namespace, out object value) ?? false)
                {
                    plugin.Value = value;
                }

                plugin.Item = this.viewModel.Item;
            }

            // The presenter is bound to this same list, so the panels it shows are the objects
            // whose Value is read at save.
            this.itemPluginPresenter.ItemsSource = Plugins;
        }

        private void CanSave(object sender, CanExecuteRoutedEventArgs e)
        {
            // Save is enabled only when the view model reports the item valid and no binding in
            // this view has a validation error.
            e.CanExecute = viewModel.IsValid && !this.HasValidationErrors();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The handler removes itself, so focus, validation and tour setup run only on the
            // first Loaded.
            Loaded -= OnLoaded;

            // Queued at ApplicationIdle so it runs after the view has been laid out and its text
            // box can take focus.
            this.Dispatcher.BeginInvoke((Action)delegate
            {
                FocusManager.SetFocusedElement(this, tbQuantity);
                Keyboard.Focus(tbQuantity);
                tbQuantity.Focus();

                // When negative prices are allowed, price fields should not have validation rules
                if (ApplicationData.Instance.AllowNegativePrices)
                {
                    // GetBinding returns null for an unbound box, and the null-conditional calls
                    // then do nothing.
                    BindingOperations.GetBinding(tbPrice, TextBox.TextProperty)?.ValidationRules?.Clear();
                    BindingOperations.GetBinding(tbPriceBeforeTax, TextBox.TextProperty)?.ValidationRules?.Clear();
                }

                // OnTourClosed clears this flag, so once the tour has been closed it is not added
                // again in this session.
                if (Session.Get<bool>("GuidedTour.Management.Documents.Add"))
                {
                    AddGuidedTour();
                }

            }, System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        }

        private void AddGuidedTour()
        {
            var t = new Wpf.Toolkit.Controls.GuidedTour
            {
                Context = "GuidedTour.Management.Documents.Add.Item"
            };

            t.Closed += OnTourClosed;
            t.Finished += OnTourFinished;

            t.Items = new Wpf.Toolkit.Controls.GuidedTourItem[]
            {
                new Wpf.Toolkit.Controls.GuidedTourItem
                {
                    Title = TranslationService.GetTranslation("Management.Documents.Guide.Add.Item.Quantity.Title"),
                    Content = TranslationService.GetTranslation("Management.Documents.Guide.Add.Item.Quantity.Content"),
                    Placement = Wpf.Toolkit.Controls.GuidedTourItem.ItemPlacement.Bottom,
                    Target = this.tbQuantity
                },
                  new Wpf.Toolkit.Controls.GuidedTourItem
                {
                    Title = TranslationService.GetTranslation("Management.Documents.Guide.Add.Item.Price.Title"),
                    Content = TranslationService.GetTranslation("Management.Documents.Guide.Add.Item.Price.Content"),
                    Placement = Wpf.Toolkit.Controls.GuidedTourItem.ItemPlacement.Bottom,
                    Target = this.tbPrice
                },
                  new Wpf.Toolkit.Controls.GuidedTourItem
                {
                    Title = TranslationService.GetTranslation("Management.Documents.Guide.Add.Item.Save.Title"),
                    Content = TranslationService.GetTranslation("Management.Documents.Guide.Add.Item.Save.Content"),
                    Placement = Wpf.Toolkit.Controls.GuidedTourItem.ItemPlacement.Bottom,
                    Target = this.btnSave
                }
            };

            this.ContentGrid.Children.Add(t);
        }

        private void OnTourFinished(object sender, RoutedEventArgs e)
        {
            NotifyTourFinished();
        }

        private static void NotifyTourFinished()
        {
            EventAggregator.Instance.GetEvent<GuidedTourFinishedEvent>().Publish(new GuidedTourPayload("GuidedTour.Management.Documents.Add.Item"));
        }

        private void OnTourClosed(object sender, RoutedEventArgs e)
        {
            // Mark guided tour as finished
            Session.Set("GuidedTour.Management.Documents.Add", false);
            // Storing the property as "1" records the dismissal beyond the session flag.
            BrinevexContainer.Resolve<IApplicationService>().AddProperty(new ApplicationProperty("GuidedTour.Management.Documents.Add", "1"));
        }

        private void OnSaveExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (!btnSave.IsFocused)
            {
                // Show finished event if save was invoked by Ctrl+S
                OnTourFinished(sender, e);
            }

            // The Save command and the button's click handler OnSave both end in RaiseSavedEvent.
            RaiseSavedEvent();
        }

        public string Title { get; set; }

        public event EventHandler<DocumentItemChangedEventArgs> DocumentItemChanged;

        private void OnSave(object sender, RoutedEventArgs e)
        {
            RaiseSavedEvent();
        }

        private void RaiseSavedEvent()
        {
            // Moving focus to the button takes it off any text box, which for TextBox.Text
            // bindings with the default LostFocus trigger pushes pending text into the view model
            // before it is read.
            this.btnSave.Focus();

            Dictionary<string, object> extraData = null;

            // When the view model's OnSave returns false, no event is raised at all.
            if (viewModel.OnSave())
            {
                // extraData stays null when there are no plugins, so subscribers get a null
                // ExtraData in that case.
                if (this.Plugins.Any())
                {
                    extraData = new Dictionary<string, object>();

                    foreach (var plugin in this.Plugins)
                    {
                        try
                        {
                            // Values are keyed by each plugin's CommonName. Dictionary.Add throws
                            // on a repeated name, and the Value getter may throw too, and the
                            // catch logs it and goes on, so for two plugins with the same name
                            // only the first value is kept.
                            extraData.Add(plugin.CommonName, plugin.Value);
                        }
                        catch (Exception ex)
                        {
                            logger.Error(ex);
                        }
                    }
                }

                if (DocumentItemChanged != null)
                {
                    // EditMode is the mode given at construction, passed back so the subscriber
                    // knows how to apply the item.
                    DocumentItemChanged(this, new DocumentItemChangedEventArgs { Item = viewModel.Item, EditMode = editMode, ExtraData = extraData });
                }
            }
        }

        private void OnCloseFlyout(object sender, RoutedEventArgs e)
        {
            if (DocumentItemChanged != null)
            {
                DocumentItemChanged(this, new DocumentItemChangedEventArgs { IsCanceled = true });
            }

            // After a cancel the view drops its references to the document and to the extra data
            // it was given.
            document = null;
            extraData = null;
        }

        private void OnTaxChanged(object sender, SelectionChangedEventArgs e)
        {
            // RemovedItems is empty when a combo box gets a selection where none existed, so only
            // a change away from an existing tax replaces an entry.
            if (e.RemovedItems.Count > 0)
            {
                // The combo box's DataContext is its tax row, and the row's container gives that
                // row's index in taxesItemsControl, used as the ItemTaxes index; for example, a
                // change in the second combo box gives index 1.
                var container = taxesItemsControl.ItemContainerGenerator
                   .ContainerFromItem(((ComboBox)e.OriginalSource).DataContext);

                int index = taxesItemsControl.ItemContainerGenerator.IndexFromContainer(container);

                // The row is replaced by a new view model around a clone of the chosen tax, so the
                // item does not hold the instance from the selection list.
                this.viewModel.ItemTaxes[index] = new DocumentItemViewModel.DocumentItemTaxViewModel(((Tax)e.AddedItems[0]).Clone() as Tax);
            }
        }
    }
}
