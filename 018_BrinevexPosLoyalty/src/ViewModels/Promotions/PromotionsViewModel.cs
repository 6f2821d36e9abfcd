/*
 * Drives the promotion list screen. The list loads lazily from the loyalty service, and a detail
 * view opens for new or existing promotions. The edit and delete commands act on the selected list
 * item. A PromotionChangedEvent that is not a deletion adds or replaces a list entry, selects it
 * and closes the dialog. A delete goes to the service first, then updates the list locally and
 * publishes a deleted event, which this class's own handler ignores. The subscription made in the
 * constructor is removed in OnDisposing.
 */
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common;
using Brinevex.Pos.Core;
using Brinevex.Pos.Management.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace Brinevex.Pos.Loyalty.ViewModels.Promotions
{
    public class PromotionsViewModel : ManagementViewModelBase
    {
        // Private variables

        private ObservableCollection<PromotionListItemViewModel> _promotions;
        private PromotionListItemViewModel _selectedItem;

        // Ctor

        public PromotionsViewModel()
            : base()
        {
            // In design mode no commands are created and no event subscription is made, so the
            // command properties stay null.
            if (!IsInDesignMode)
            {
                // The commands are enabled only while something is selected. They act on the
                // command parameter, which is cast to a list item.
                EditPromotion = new RelayCommand((x) => OnEditPromotion((PromotionListItemViewModel)x), (x) => SelectedItem != null);
                DeletePromotion = new RelayCommand((x) => OnDeletePromotion((PromotionListItemViewModel)x), (x) => SelectedItem != null);

                EventAggregator.Instance.GetEvent<PromotionChangedEvent>().Subscribe(OnPromotionChanged);
            }
        }

        /// <summary>
        /// Invoked when [promotion changed].
        /// </summary>
        /// <param name="payload">The payload.</param>
        private void OnPromotionChanged(PromotionChangedPayload payload)
        {
            // Deletions are already applied in OnDeletePromotion, which publishes this same event,
            // so this handler returns early for them.
            if (payload.IsDeleted)
            {
                return;
            }

            // A fresh wrapper is made, so its cached days-of-week label is computed again from the
            // changed promotion.
            var model = new PromotionListItemViewModel(payload.Promotion);

            if (payload.IsNew)
            {
                Promotions.Add(model);
            }
            else
            {
                // An edit finds the entry to replace through the current selection, not through
                // the promotion Id. If the selection is not in the list, the index is -1, nothing
                // is replaced, and the new model still becomes SelectedItem.
                var index = Promotions.IndexOf(SelectedItem);

                if (index >= 0)
                {
                    Promotions[index] = model;
                }
            }

            SelectedItem = model;

            // An add can turn an empty list into a non-empty one, so ArePromotionsEmpty is
            // re-raised.
            OnPropertyChanged("ArePromotionsEmpty");

            CloseDialog();
        }

        /// <summary>
        /// Processes deleting promotions.
        /// </summary>
        /// <param name="item">Selected promotion.</param>
        private void OnDeletePromotion(PromotionListItemViewModel item)
        {
            // The delete continues only when the dialog result is true. A false or null result
            // skips it.
            if (ShowDialog(string.Format(TranslationService.GetTranslation("Loyalty.Promotions.Delete.Confirmation"), item.Promotion.Name), TranslationService.GetTranslation("Loyalty.Promotions.Delete"),
                        MessageBoxButton.YesNo, DialogType.Question) == true)
            {
                try
                {
                    // The service delete runs first, so if it throws, the list and other
                    // subscribers stay unchanged and the error text is shown instead.
                    Service.Delete(item.Promotion.Id);

                    Promotions.Remove(item);

                    EventAggregator.Instance.GetEvent<PromotionChangedEvent>().Publish(new PromotionChangedPayload() { IsDeleted = true, Promotion = item.Promotion });

                    OnPropertyChanged("ArePromotionsEmpty");
                }
                catch (Exception e)
                {
                    ShowNotification(string.Format(TranslationService.GetTranslation("Loyalty.Promotions.Delete.Error"), e.Message));
                }
            }
        }

        /// <summary>
        /// Processes editing or promotion.
        /// </summary>
        /// <param name="item">Selected item to edit.</param>
        private void OnEditPromotion(PromotionListItemViewModel item)
        {
            // Fetches the full promotion from the service by Id rather than editing the list model
            // directly.
            var promotion = Service.GetPromotion(item.Promotion.Id);

            OpenPromotionView(string.Format(TranslationService.GetTranslation("Loyalty.Promotions.Edit.Title"), promotion.Name), promotion);
        }

        #region Properties

        /// <summary>
        /// Loads data access service.
        /// </summary>
        /// <value>The service.</value>
        private ILoyaltyService Service
        {
            get
            {
                // The service is resolved from the container on every access, not stored.
                return BrinevexContainer.Resolve<ILoyaltyService>();
            }
        }

        /// <summary>
        /// Gets or sets the edit promotion command.
        /// </summary>
        public RelayCommand EditPromotion { get; set; }

        /// <summary>
        /// Gets or sets the delete promotion command.
        /// </summary>
        public RelayCommand DeletePromotion { get; set; }

        /// <summary>
        /// Adds new promotion.
        /// </summary>
        public void AddPromotion()
        {
            OpenPromotionView(TranslationService.GetTranslation("Loyalty.Promotions.New.Title"));
        }

        /// <summary>
        /// Opens promotion detail view.
        /// </summary>
        /// <param name="title">Promotion title.</param>
        /// <param name="promotion">Promotion to show.</param>
        private void OpenPromotionView(string title, Models.Promotion promotion = null)
        {
            var view = BrinevexContainer.GetInstance<IPromotionView>();

            // A null promotion, as passed by AddPromotion, opens the view for creating a new
            // promotion.
            view.Promotion = promotion;

            OpenView(title, view);
        }

        /// <summary>
        /// Gets catalog promotions.
        /// </summary>
        public ObservableCollection<PromotionListItemViewModel> Promotions
        {
            get
            {
                // The first read fetches all promotions from the service and wraps them.
                // ReloadPromotions clears the field so that the next read fetches them again.
                return _promotions ?? (_promotions = new ObservableCollection<PromotionListItemViewModel>(GetPromotions().Select(x => new PromotionListItemViewModel(x))));
            }
            set
            {
                _promotions = value;

                OnPropertyChanged("Promotions");
            }
        }

        /// <summary>
        /// Gets a value if there are promotions.
        /// </summary>
        public bool ArePromotionsEmpty
        {
            get
            {
                // Reading Promotions here loads the list if it has not been loaded yet.
                return Promotions == null || !Promotions.Any();
            }
        }

        /// <summary>
        /// Gets  or sets selected promotion.
        /// </summary>
        public PromotionListItemViewModel SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                _selectedItem = value;

                OnPropertyChanged("SelectedItem");
            }
        }

        internal void ReloadPromotions()
        {
            // Clears the cache and then raises the change, so bound views read Promotions again
            // and trigger a fresh fetch.
            _promotions = null;

            OnPropertyChanged("Promotions");
        }

        /// <summary>
        /// Returns promotions collection.
        /// </summary>
        /// <returns>Promotion collection.</returns>
        private IEnumerable<Models.Promotion> GetPromotions()
        {
            return Service.GetPromotions();
        }

        protected override void OnDisposing()
        {
            base.OnDisposing();

            // Removes the handler added in the constructor, so the event aggregator no longer
            // calls into this disposed instance.
            EventAggregator.Instance.GetEvent<PromotionChangedEvent>().Unsubscribe(OnPromotionChanged);
        }

        #endregion
    }
}
