/*
 * Backs the payment types list screen: a lazily loaded collection from the document facade, the
 * current selection and a delete command. Deletion asks for confirmation, removes the record
 * through the facade, publishes a delete event and then drops it from the list. The view calls
 * AddPaymentType and UpdatePaymentType after its editor saves, so the list reflects changes
 * without reloading.
 */
using Brinevex.Common.Logging;
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Exceptions;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Pos.Management.ViewModels;
using Brinevex.Pos.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows;

namespace Brinevex.Pos.Management.PaymentTypes.ViewModels
{
    public class PaymentTypesViewModel : ManagementViewModelBase
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Commands

        public RelayCommand Delete { get; set; }

        #endregion

        public PaymentTypesViewModel()
        {
            this.BindCommands();
        }

        #region Public methods

        /// <summary>
        /// Setting Items to null raises a change notification; when the binding re-reads the
        /// getter, a fresh list is loaded from the facade.
        /// </summary>
        public void OnRefresh()
        {
            this.Items = null;
        }

        #endregion

        #region Private methods
        private void BindCommands()
        {
            // Delete is enabled only while a row is selected.
            this.Delete = new RelayCommand(x => OnDelete(), x => this.SelectedItem != null);
        }

        private void OnDelete()
        {
            // A null dialog result counts as a refusal, the same as No.
            if (this.ShowDialog(string.Format(TranslationService.GetTranslation("Management.PaymentTypes.Delete.Confirmation"), SelectedItem.Name), TranslationService.GetTranslation("Management.PaymentTypes.Delete"), MessageBoxButton.YesNo, DialogType.Question) ?? false)
            {
                try
                {
                    // The facade call comes first, so the event and the list only change once
                    // deletion succeeded; if any step throws, the item stays in the list.
                    Singleton<DocumentFacade>.Instance.DeletePaymentType(SelectedItem);

                    EventAggregator.Instance.GetEvent<PaymentTypeChangedEvent>().Publish(new PaymentTypeChangedPayload(SelectedItem) { Mode = EditMode.Delete });

                    this.Items.Remove(this.SelectedItem);
                }
                catch (DataViolationException)
                {
                    // A data violation gets its own message without logging; any other failure is
                    // logged and shown with its message.
                    this.ShowNotification(TranslationService.GetTranslation("Management.PaymentTypes.Delete.DataViolation"), NotificationMessageType.Error);
                }
                catch (Exception ex)
                {
                    logger.Error(ex);

                    this.ShowNotification(string.Format(TranslationService.GetTranslation("Management.PaymentTypes.Delete.Error"), ex.Message), NotificationMessageType.Error);
                }
            }
        }
        #endregion

        #region Public properties

        public ObservableCollection<PaymentType> Items
        {
            get
            {
                // Loaded on first read after construction or after OnRefresh clears it.
                if (_items == null)
                {
                    _items = new ObservableCollection<PaymentType>(Singleton<DocumentFacade>.Instance.GetPaymentTypes());
                }

                return _items;
            }
            set
            {
                _items = value;
                OnPropertyChanged("Items");
            }
        }

        public PaymentType SelectedItem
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
        #endregion

        public void AddPaymentType(PaymentType paymentType)
        {
            Items.Add(paymentType);
            // Selecting the added item highlights the just-created payment type in the list.
            SelectedItem = paymentType;

            this.ShowNotification(TranslationService.GetTranslation("Management.PaymentTypes.PaymentType.Saved.Created"), NotificationMessageType.Success);
        }

        public void UpdatePaymentType(PaymentType paymentType)
        {
            // Replaces the selected entry in place because the editor worked on the object Clone
            // returned rather than the listed one, so the collection still holds the old object.
            var index = Items.IndexOf(SelectedItem);

            Items[index] = paymentType;
            SelectedItem = paymentType;

            this.ShowNotification(TranslationService.GetTranslation("Management.PaymentTypes.PaymentType.Saved.Updated"), NotificationMessageType.Success);
        }
        protected override void OnDisposing()
        {
            base.OnDisposing();
        }

        private ObservableCollection<PaymentType> _items;
        private PaymentType _selectedItem;
    }
}
