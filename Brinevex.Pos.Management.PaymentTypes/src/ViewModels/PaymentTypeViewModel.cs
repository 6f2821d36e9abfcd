/*
 * Edits a single payment type and persists it through the document facade. The wrapped model is
 * created on demand, so the bound properties have an object to write into, and replacing it
 * refreshes every binding at once. Save checks for a shortcut key clash, validates the model,
 * saves it and then publishes a change event marked new or edit; exceptions from these steps are
 * logged and turned into a false result.
 */
using System;
using Brinevex.Pos.ViewModels;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Core;
using Brinevex.Pos.Facade;
using Brinevex.Pos.Core.Validation;
using Brinevex.Pos.Common;
using Brinevex.Common.Text;
using Brinevex.Common.Logging;
using Brinevex.Modularity.Infrastructure.Events;
using System.Reflection;

namespace Brinevex.Pos.Management.PaymentTypes.ViewModels
{
    public class PaymentTypeViewModel : ValidatedViewModel
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private PaymentType _paymentType;

        #region ctor.

        public PaymentTypeViewModel()
        {
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Returns true only after both the facade save and the event publish succeed.
        /// showNotifications governs only the exception path; the clash dialog and the validation
        /// message are shown regardless.
        /// </summary>
        public bool Save(bool showNotifications = true)
        {
            try
            {
                // A null or empty shortcut key skips the uniqueness check. A match is only a clash
                // when its Id differs, so re-saving a payment type with its own key passes.
                if (!string.IsNullOrEmpty(this.PaymentType.ShortcutKey))
                {
                    var existingPaymentType = Singleton<DocumentFacade>.Instance.GetPaymentTypeByShortcutKey(PaymentType.ShortcutKey);

                    if (existingPaymentType != null && !existingPaymentType.Id.Equals(this.PaymentType.Id))
                    {
                        this.ShowDialog(string.Format(TranslationService.GetTranslation("Management.PaymentTypes.PaymentType.Error.ExistingShortcutKey"), existingPaymentType.Name), TranslationService.GetTranslation("Management.PaymentTypes.PaymentType.Error.ExistingShortcutKey.Title"), DialogType.Error);

                        return false;
                    }
                }

                // Decided before SavePaymentType so the event can report an insert; a null Id
                // counts as new, the same rule Default uses when opening the editor.
                bool isNew = PaymentType.Id == null;

                var validationResult = ModelValidator.Validate(PaymentType);

                if (!validationResult.IsValid)
                {
                    this.ShowNotification(validationResult.Message, NotificationMessageType.Error);

                    return false;
                }

                Singleton<DocumentFacade>.Instance.SavePaymentType(PaymentType);

                EventAggregator.Instance.GetEvent<PaymentTypeChangedEvent>().Publish(new PaymentTypeChangedPayload(PaymentType) { Mode = isNew ? EditMode.New : EditMode.Edit });

                return true;
            }
            catch(Exception ex)
            {
                logger.Error(ex);

                if(showNotifications)
                {
                    this.ShowNotification(ex.Message, NotificationMessageType.Error);
                }

                return false;
            }
        }
        #endregion

        #region Public properties

        [Required]
        public string Name
        {
            get
            {
                return PaymentType?.Name;
            }
            set
            {
                PaymentType.Name = value;
                OnPropertyChanged("Name");
            }
        }

        public bool IsFiscal
        {
            get
            {
                return PaymentType.IsFiscal;
            }
            set
            {
                PaymentType.IsFiscal = value;
                OnPropertyChanged("IsFiscal");
            }
        }

        public bool? MarkAsPaid
        {
            get
            {
                return PaymentType?.MarkAsPaid;
            }
            set
            {
                PaymentType.MarkAsPaid = value.Value;

                // Turning MarkAsPaid off forces change to be disallowed and a customer to be
                // required, going through the property setters so those bindings update too;
                // turning it on leaves both as they are.
                if(value == false)
                {
                    IsChangeAllowed = false;
                    IsCustomerRequired = true;
                }

                OnPropertyChanged("MarkAsPaid");
            }
        }

        public bool? IsChangeAllowed
        {
            get
            {
                return PaymentType?.IsChangeAllowed;
            }
            set
            {
                PaymentType.IsChangeAllowed = value.Value;
                OnPropertyChanged("IsChangeAllowed");
            }
        }

        public bool? IsCustomerRequired
        {
            get
            {
                return PaymentType?.IsCustomerRequired;
            }
            set
            {
                PaymentType.IsCustomerRequired = value.Value;
                OnPropertyChanged("IsCustomerRequired");
            }
        }

        public PaymentType PaymentType
        {
            get
            {
                // Lazily created so a view model without an assigned payment type still edits a
                // blank one.
                if (_paymentType == null)
                {
                    _paymentType = new PaymentType();
                }

                return _paymentType;
            }
            set
            {
                _paymentType = value;
                // An empty property name makes bindings re-read every property, since all wrapper
                // properties read through this model.
                OnPropertyChanged(string.Empty);
            }
        }

        #endregion
    }
}
