/*
 * Drives the promotions management screen: it loads the promotion list lazily from
 * ILoyaltyService, opens the promotion editor as a dialog view to add or edit, and deletes a
 * promotion after a confirmation. Saved edits come back through PromotionChangedEvent, which the
 * constructor subscribes to outside design mode and OnDisposing unsubscribes from. The handler
 * adds or replaces a list row, selects it and closes the dialog. A deletion removes the row
 * locally and publishes the same event with IsDeleted set, which the handler ignores.
 */
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Common;
using Brinevex.Pos.Core;
using Brinevex.Pos.Loyalty.Models;
using Brinevex.Pos.Management.ViewModels;
using Brinevex.Pos.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Brinevex.Pos.Loyalty.ViewModels.Promotions
{
    public class PromotionsViewModel : ManagementViewModelBase
    {
        private ObservableCollection<PromotionListItemViewModel> _promotions;
        private PromotionListItemViewModel _selectedItem;

        public RelayCommand EditPromotion { get; set; }

        public RelayCommand DeletePromotion { get; set; }

        public PromotionsViewModel()
        {
            if (!ViewModelBase.IsInDesignMode)
            {
                // Execute casts the command parameter to a list row, while CanExecute looks only
                // at SelectedItem and not at the parameter.
                this.EditPromotion = new RelayCommand(x => OnEditPromotion((PromotionListItemViewModel)x), x => this.SelectedItem != null);
                this.DeletePromotion = new RelayCommand(x => OnDeletePromotion((PromotionListItemViewModel)x), x => this.SelectedItem != null);

                Brinevex.Modularity.Infrastructure.Events.EventAggregator.Instance.GetEvent<PromotionChangedEvent>().Subscribe(OnPromotionChanged);
            }
        }

        private void OnPromotionChanged(PromotionChangedPayload payload)
        {
            // Deletions are handled entirely in OnDeletePromotion, which publishes this same event
            // after removing the row itself.
            if(payload.IsDeleted == true)
            {
                return;
            }

            var item = new PromotionListItemViewModel(payload.Promotion);

            if(payload.IsNew == true)
            {
                this.Promotions.Add(item);
            }
            else
            {
                // An edit replaces the row at the position of the current selection, so it relies
                // on the editor having been opened for the selected row; if the selection is not
                // in the list (index -1), nothing is replaced, but the new row is still selected.
                var idx = this.Promotions.IndexOf(SelectedItem);

                if (idx >= 0)
                {
                    this.Promotions[idx] = item;
                }
            }

            SelectedItem = item;            

            // Adding the first promotion can change ArePrromotionsEmpty from true to false.
            OnPropertyChanged("ArePrromotionsEmpty");
            CloseDialog();
        }

        /// <summary>
        /// Hides the management screen's dialog, where the promotion editor is shown.
        /// </summary>
        private static void CloseDialog()
        {
            Modularity.Infrastructure.Events.EventAggregator.Instance.GetEvent<DialogViewEvent>().Publish(new DialogViewPayload(false));
        }

        private void OnDeletePromotion(PromotionListItemViewModel item)
        {
            // The translated confirmation text is a format string that receives the promotion name
            // as {0}.
            var result = this.ShowDialog(string.Format(TranslationService.GetTranslation("Loyalty.Promotions.Delete.Confirmation"), item.Promotion.Name), TranslationService.GetTranslation("Loyalty.Promotions.Delete"),
                                                System.Windows.MessageBoxButton.YesNo, DialogType.Warning);

            if(result == true)
            {
                try
                {
                    // The service call runs first, so if it throws, the row stays, no event is
                    // published and only the error notification is shown.
                    Service.Delete(item.Promotion.Uid);

                    this.Promotions.Remove(item);

                    Brinevex.Modularity.Infrastructure.Events.EventAggregator.Instance.GetEvent<PromotionChangedEvent>().Publish(new PromotionChangedPayload()
                    {
                        IsDeleted = true,
                        Promotion = item.Promotion
                    });

                    OnPropertyChanged("ArePrromotionsEmpty");
                }
                catch(Exception ex)
                {
                    this.ShowNotification(string.Format(TranslationService.GetTranslation("Loyalty.Promotions.Delete.Error"), ex.Message), NotificationMessageType.Error);
                }
            }
        }

        private void OnEditPromotion(PromotionListItemViewModel item)
        {
            // Reloads the promotion by Uid rather than passing the list row's object, so the
            // editor works on a fresh copy.
            var promotion = Service.GetPromotion(item.Promotion.Uid);

            OpenPromotionView(promotion);
        }

        private ILoyaltyService Service
        {
            get
            {
                // Resolved from the container on every access rather than stored.
                return BrinevexContainer.Resolve<ILoyaltyService>();
            }
        }

        public void AddPromotion()
        {
            // A null promotion makes the editor start a new one; on save the handler takes the
            // IsNew branch and appends the row.
            OpenPromotionView(null);
        }

        private void OpenPromotionView(Promotion promotion = null)
        {
            var view = BrinevexContainer.GetInstance<IPromotionView>();

            view.Promotion = promotion;

            // The same title key is used whether a promotion is added or edited.
            OpenView(TranslationService.GetTranslation("Loyalty.Promotions.New.Title"), view);
        }

        public ObservableCollection<PromotionListItemViewModel> Promotions
        {
            get
            {
                if(_promotions == null)
                {
                    // First read queries the service and wraps each promotion in a row; reading
                    // ArePrromotionsEmpty can therefore trigger this load.
                    _promotions = new ObservableCollection<PromotionListItemViewModel>(this.GetPromotions().Select(x => new PromotionListItemViewModel(x)));
                }

                return _promotions;
            }

            set
            {
                _promotions = value;
                OnPropertyChanged("Promotions");
            }
        }

        public bool ArePrromotionsEmpty
        {
            get
            {
                return this.Promotions == null || this.Promotions.Any() == false;
            }
        }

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
            // Clearing the field and raising Promotions makes bindings read the getter again,
            // which rebuilds the list from the service.
            _promotions = null;
            OnPropertyChanged("Promotions");
        }

        private IEnumerable<Promotion> GetPromotions()
        {
            return Service.GetPromotions();
        }

        protected override void OnDisposing()
        {
            base.OnDisposing();

            // Without this the static event aggregator would keep calling OnPromotionChanged on a
            // disposed screen.
            Brinevex.Modularity.Infrastructure.Events.EventAggregator.Instance.GetEvent<PromotionChangedEvent>().Unsubscribe(OnPromotionChanged);
        }
    }
}
