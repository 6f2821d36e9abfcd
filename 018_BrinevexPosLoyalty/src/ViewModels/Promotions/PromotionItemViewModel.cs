/*
 * Wraps one promotion item model for editing. Each settable property writes straight through to
 * the model and raises change notifications for itself and for any computed property that depends
 * on it, so bound views stay in step. Changing Value or PriceType re-raises HasErrors, which
 * checks the value against the chosen price type. The price-type choices come from the enum with
 * translated labels and are cached in a static list that all instances share.
 */
using Brinevex.Common.Text;
using Brinevex.Pos.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brinevex.Pos.Loyalty.ViewModels.Promotions
{
    public class PromotionItemViewModel : ViewModelBase
    {
        private Models.PromotionItem _item;

        /// <summary>
        /// Shared by every instance. It is filled on the first read of PriceTypes and never
        /// rebuilt, so the labels keep the translations that were active at that moment.
        /// </summary>
        private static List<object> _priceTypes;

        /// <summary>
        /// Yields one anonymous object per enum member, pairing a translated label with the enum
        /// value. The translation key ends with the member name, for example
        /// "...Item.PriceType.Discount".
        /// </summary>
        private IEnumerable<object> PriceTypeCollection
        {
            get
            {
                foreach (var type in Enum.GetValues(typeof(PromotionPriceType)).Cast<PromotionPriceType>())
                {
                    yield return new
                    {
                        DisplayValue = TranslationService.GetTranslation("Loyalty.Promotions.Promotion.Item.PriceType." + type),
                        Value = type
                    };
                }
            }
        }

        public PromotionItemViewModel(Models.PromotionItem item)
        {
            Item = item;
        }

        public Models.PromotionItem Item
        {
            get
            {
                return _item;
            }
            set
            {
                _item = value;
            }
        }

        public bool IsConditional
        {
            get
            {
                return Item.IsConditional;
            }
            set
            {
                Item.IsConditional = value;

                OnPropertyChanged("IsConditional");
            }
        }

        public bool IsConditionalPromotionAllowed
        {
            get
            {
                // Conditional promotion is offered only when the wrapped catalog item is not a
                // group.
                return !Item.Item.IsGroup;                
            }
        }

        public decimal Value
        {
            get
            {
                return Item.Value;
            }
            set
            {
                Item.Value = value;

                OnPropertyChanged("Value");
                // HasErrors reads Value, so it has to be re-raised whenever Value changes.
                OnPropertyChanged("HasErrors");
            }
        }

        public bool HasErrors
        {
            get
            {
                // A Nominal price must not be negative. A Discount must lie between 0 and 100
                // inclusive: 100 passes, while 100.5 or -1 is an error. Any other price type never
                // reports an error.
                return (PriceType == PromotionPriceType.Nominal && Value < 0)
                    || (PriceType == PromotionPriceType.Discount && (Value < 0 || Value > 100));
            }
        }

        public string Name
        {
            get
            {
                return Item.Item.Name;
            }
        }

        public PromotionPriceType PriceType
        {
            get
            {
                return Item.PriceType;
            }
            set
            {
                Item.PriceType = value;

                OnPropertyChanged("PriceType");
                // Both IsDiscountPriceTypeSelected and HasErrors are derived from PriceType, so
                // both are announced here.
                OnPropertyChanged("IsDiscountPriceTypeSelected");
                OnPropertyChanged("HasErrors");
            }
        }

        public bool IsDiscountPriceTypeSelected
        {
            get
            {
                return PriceType == PromotionPriceType.Discount;
            }
        }

        public List<object> PriceTypes
        {
            get
            {
                // Built only once for the whole process and reused by later instances.
                if (_priceTypes == null) _priceTypes = new List<object>(PriceTypeCollection);

                return _priceTypes;
            }
        }

        public PromotionConditionType ConditionType
        {
            get
            {
                return Item.Condition.ConditionType;
            }
            set
            {
                // Changes the existing condition object in place, so Item.Condition must not be
                // null.
                Item.Condition.ConditionType = value;

                OnPropertyChanged("ConditionType");
                OnPropertyChanged("IsConditionLimited");
            }
        }

        public bool IsConditionLimited
        {
            get
            {
                return Item.Condition.ConditionType == PromotionConditionType.Limited;
            }
        }
        
        public Models.PromotionItem.PromotionCondition Condition
        {
            get
            {
                return Item.Condition;
            }
            set
            {
                Item.Condition = value;

                // Replacing the whole condition can also change ConditionType and
                // IsConditionLimited, so all three are raised.
                OnPropertyChanged("ConditionType");
                OnPropertyChanged("Condition");
                OnPropertyChanged("IsConditionLimited");
            }
        }
    }
}
