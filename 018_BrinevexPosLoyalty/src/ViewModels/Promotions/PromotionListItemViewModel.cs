/*
 * Wraps a promotion for list display and adds a translated, comma-separated short label for its
 * days of week.
 */
using Brinevex.Common.Text;
using Brinevex.Pos.ViewModels;
using System;
using System.Linq;

namespace Brinevex.Pos.Loyalty.ViewModels.Promotions
{
    public class PromotionListItemViewModel : ViewModelBase
    {
        private string _daysOfWeekShortNames;

        public PromotionListItemViewModel(Models.Promotion promotion)
        {
            Promotion = promotion;
        }

        public Models.Promotion Promotion { get; set; } 

        public string DaysOfWeekShortNames
        {
            get
            {
                // Computed on the first read and cached, so later changes to Promotion or its
                // DaysOfWeek do not show. When the value equals All, a single "All" label is used.
                // Otherwise every enum member whose bits are all set in DaysOfWeek adds its own
                // short label.
                return _daysOfWeekShortNames ?? (_daysOfWeekShortNames = Promotion.DaysOfWeek == PromotionDayOfWeek.All
                    ? TranslationService.GetTranslation("Loyalty.Promotions.Promotion.DaysOfWeek.All.ShortName")
                    : string.Join(",", (Enum.GetValues(typeof(PromotionDayOfWeek)).Cast<PromotionDayOfWeek>()).
                        Where(m => Promotion.DaysOfWeek.HasFlag(m)).
                        Select(x => TranslationService.GetTranslation("Loyalty.Promotions.Promotion.DaysOfWeek." + x + ".ShortName"))));
            }
        }
    }
}
