/*
 * Pairs a discount apply rule with a display name. The name comes from translations under a key
 * that ends in the rule's enum name, and it is fixed once, at construction.
 */
using Brinevex.Common.Text;
using Brinevex.Pos.Core;

namespace Brinevex.Pos.Management.Documents.ViewModels
{
    public class DiscountApplyRuleViewModel
    {
        public DiscountApplyRuleViewModel(DiscountApplyRule discountApplyRule)
        {
            this.DisplayName = TranslationService.GetTranslation($"Invoices.Documents.List.Document.Total.Summary.Discount.DiscountApplyRule.{discountApplyRule}");
            this.DiscountApplyRule = discountApplyRule;
        }
        public string DisplayName { get; set; }

        public DiscountApplyRule DiscountApplyRule { get; set; }
    }
}
