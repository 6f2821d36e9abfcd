/*
 * Edits one loss-and-damage document item in a flyout and reports the result through
 * DocumentItemChanged, with the item and edit mode on save or only a canceled flag on close. On
 * first load it focuses the quantity box and, when the session flag is set, adds a three-step
 * guided tour over quantity, price and Save. Closing the tour clears that flag and persists the
 * dismissal as an application property. Saving goes through no view-model check, no plugins and no
 * extra data.
 */
using Brinevex.Pos.Management.Documents.Events;
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Services;
using Brinevex.Pos.Management.Documents.ViewModels;
using System;
using System.Windows;
using System.Windows.Input;

namespace Brinevex.Pos.Management.Documents.Views.Partials
{
    /// <summary>
    /// Interaction logic for EditLossAndDamageDocumentItemView.xaml
    /// </summary>
    public partial class EditLossAndDamageDocumentItemView : Brinevex.Pos.Management.Core.IDocumentPropertyEditor
    {
        private EditMode editMode;

        public EditLossAndDamageDocumentItemView(DocumentItem item)
        {
            InitializeComponent();

            viewModel.Item = item;
            // Only an Executed handler is bound, so whether Save is available is not tied to item
            // validity here.
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Save, OnSaveExecuted));
        }

        /// <summary>
        /// The one-argument constructor leaves editMode at the enum's default value, and this
        /// overload sets it after the item is loaded.
        /// </summary>
        public EditLossAndDamageDocumentItemView(DocumentItem item, EditMode mode)
            : this(item)
        {
            editMode = mode;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The handler removes itself, so focus and tour setup happen only on the first Loaded.
            Loaded -= OnLoaded;

            // ApplicationIdle priority lets layout finish before the quantity box is focused.
            this.Dispatcher.BeginInvoke((Action)delegate
            {
                FocusManager.SetFocusedElement(this, tbQuantity);
                Keyboard.Focus(tbQuantity);
                tbQuantity.Focus();

                // The flag is cleared in OnTourClosed, so a closed tour is not shown again in this
                // session.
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
                    // The steps run in array order and point at quantity, price and Save, with
                    // each title and text taken from a translation key.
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
            // Storing "1" records the dismissal beyond the session flag.
            BrinevexContainer.Resolve<IApplicationService>().AddProperty(new ApplicationProperty("GuidedTour.Management.Documents.Add", "1"));
        }

        private void OnSaveExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (!btnSave.IsFocused)
            {
                // Show finished event if save was invoked by Ctrl+S
                OnTourFinished(sender, e);
            }

            // Both the command and the button click through OnSave end in RaiseSavedEvent.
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
            // Taking focus off the text boxes lets TextBox.Text bindings with the default
            // LostFocus trigger commit their text before the item is sent.
            this.btnSave.Focus();

            if (DocumentItemChanged != null)
            {
                // The item goes out as the view model holds it, with no validation step before the
                // event.
                DocumentItemChanged(this, new DocumentItemChangedEventArgs { Item = viewModel.Item, EditMode = editMode });
            }
        }

        private void OnCloseFlyout(object sender, RoutedEventArgs e)
        {
            if (DocumentItemChanged != null)
            {
                // The canceled event has no Item and only IsCanceled set.
                DocumentItemChanged(this, new DocumentItemChangedEventArgs { IsCanceled = true });
            }
        }
    }
}
