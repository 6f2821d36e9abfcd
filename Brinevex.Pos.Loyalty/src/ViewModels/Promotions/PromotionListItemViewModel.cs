/*
 * Presents one Promotion as a row in the promotions list and adds a display string naming the days
 * of the week on which it runs. That string is translated and computed on first read, then cached
 * for the life of the instance.
 */
using Brinevex.Common.Text;
using Brinevex.Pos.Loyalty.Models;
using Brinevex.Pos.ViewModels;
using System;
using System.Linq;

namespace Brinevex.Pos.Loyalty.ViewModels.Promotions
{
    public class PromotionListItemViewModel : ViewModelBase
    {
        private string _daysOfWeekShortNames;

        public PromotionListItemViewModel(Promotion promotion)
        {
            this.Promotion = promotion;
        }

        public Promotion Promotion { get; set; }

        public string DaysOfWeekShortNames
        {
            get
            {
                // Because the text is cached, later changes to Promotion or its DaysOfWeek do not
                // alter it; the promotions list replaces the whole row object after an edit
                // instead.
                if(_daysOfWeekShortNames == null)
                {
                    if(Promotion.DaysOfWeek == PromotionDayOfWeek.All)
                    {
                        _daysOfWeekShortNames = TranslationService.GetTranslation("Loyalty.Promotions.Promotion.DaysOfWeek.All.ShortName");
                    }
                    else
                    {
                        // Every enum value whose bits are all set in DaysOfWeek contributes its
                        // translated short name, in the order Enum.GetValues returns them, joined
                        // by commas without spaces.
                        _daysOfWeekShortNames = string.Join(",", ((PromotionDayOfWeek[])Enum.GetValues(typeof(PromotionDayOfWeek)))
                            .Cast<PromotionDayOfWeek>()
                            .Where(m => this.Promotion.DaysOfWeek.HasFlag(m))
                            .Cast<PromotionDayOfWeek>()
                            .Select(x => TranslationService.GetTranslation(string.Format("Loyalty.Promotions.Promotion.DaysOfWeek.{0}.ShortName", x.ToString()))));
                    }
                }

                return _daysOfWeekShortNames;
            }
        }
    }
}
