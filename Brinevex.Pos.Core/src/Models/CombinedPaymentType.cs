using Brinevex.Common.Text;

namespace Brinevex.Pos.Core.Models
{
    /// <summary>
    /// Used as a cash / card / etc. combined payment.
    /// </summary>
    public class CombinedPaymentType : PaymentType
    {
        public CombinedPaymentType()
        {
            // The display name is looked up through TranslationService when the object is
            // constructed.
            this.Name = TranslationService.GetTranslation("Payment.Details.PaymentTypes.Other");
        }
    }
}
