/*
 * Extends the single payment type editor for an onboarding flow where several payment types are
 * entered one after another. Each successful Add saves the current entry, appends it to a list
 * loaded lazily from the facade and starts a fresh blank entry.
 */
using Brinevex.Common.Logging;
using Brinevex.Common.Text;
using Brinevex.Pos.Common;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Pos.Management.ViewModels;
using System.Collections.ObjectModel;

namespace Brinevex.Pos.Management.PaymentTypes.ViewModels
{
    public class OnboardingPaymentTypeViewModel : PaymentTypeViewModel
    {
        public RelayCommand Add { get; set; }
        private ObservableCollection<PaymentType> _items;

        public OnboardingPaymentTypeViewModel()
        {
            if (!IsInDesignMode)
            {
                // Add is only wired outside design mode, and is enabled once the name contains
                // non-whitespace text.
                this.Add = new RelayCommand((x) => OnAdd(), (x) => this.PaymentType?.Name != null && !string.IsNullOrWhiteSpace(this.PaymentType.Name));
            }
        }

        public ObservableCollection<PaymentType> Items
        {
            get
            {
                // Loaded from the facade on first read only; the setter replaces the list without
                // raising a change notification.
                if (_items == null)
                {
                    _items = new ObservableCollection<PaymentType>(Singleton<DocumentFacade>.Instance.GetPaymentTypes());
                }

                return _items;
            }
            set
            {
                _items = value;
            }
        }

        private void OnAdd()
        {
            if (this.Save(true))
            {
                this.Items.Add(this.PaymentType);

                // A new instance is needed so the next entry doesn't edit the object that was just
                // added to Items.
                this.PaymentType = new PaymentType();
            }
            else
            {
                this.ShowNotification(TranslationService.GetTranslation("Management.PaymentTypes.Onboarding.AddMore.Error"), NotificationMessageType.Error);
            }
        }
    }
}
