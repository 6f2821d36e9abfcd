/*
 * Pairs a discount type with a translated display name. The translation key ends in the enum
 * value's name, so each value needs its own entry.
 */
using Brinevex.Common.Text;
using Brinevex.Pos.Core;

namespace Brinevex.Pos.Management.Documents.ViewModels
{
    public class DiscountTypeViewModel
    {
        public DiscountTypeViewModel(DiscountType type)
        {
            this.DisplayName = TranslationService.GetTranslation($"Invoices.Documents.List.Document.Total.Summary.Discount.DiscountType.{type}");
            this.DiscountType = type;
        }
        public string DisplayName { get; set; }

        public DiscountType DiscountType { get; set; }
    }
}
