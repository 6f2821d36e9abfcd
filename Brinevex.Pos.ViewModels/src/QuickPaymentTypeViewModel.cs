using Brinevex.Pos.Core.Models;

namespace Brinevex.Pos.ViewModels
{
    /// <summary>
    /// A payment type offered for paying at once; the shortcut reads as "Ctrl+" and the key.
    /// </summary>
    public class QuickPaymentTypeViewModel
    {
        public QuickPaymentTypeViewModel(PaymentType paymentType, bool isDefault)
        {
            PaymentType = paymentType;
            IsDefault = isDefault;
        }

        public PaymentType PaymentType { get; }

        public bool IsDefault { get; }

        public bool IsShortcutKeyAssigned => !string.IsNullOrEmpty(PaymentType.ShortcutKey);

        public string ShortcutKey => IsShortcutKeyAssigned ? "Ctrl+" + PaymentType.ShortcutKey : null;
    }
}
