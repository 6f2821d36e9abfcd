/*
 * Wraps one PromotionItem for editing in the promotion editor, reading and writing its fields
 * directly and raising change notifications so that bound controls and derived flags refresh.
 * Setting PriceType or Value re-raises HasErrors, which checks Value against the selected price
 * type. Setting ConditionType or Condition re-raises IsConditionLimited. PriceTypes supplies a
 * translated list of every PromotionPriceType value for a picker; it is built once and shared by
 * all instances.
 */
using Brinevex.Common.Text;
using Brinevex.Pos.Loyalty.Models;
using Brinevex.Pos.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brinevex.Pos.Loyalty.ViewModels.Promotions
{
    public class PromotionItemViewModel : ViewModelBase
    {
        /// <summary>
        /// Backing store for Item; the Item setter raises no notification, so replacing the item
        /// after binding does not refresh the view.
        /// </summary>
        private PromotionItem _item;
        /// <summary>
        /// Static cache shared by every instance and filled on the first PriceTypes read, so the
        /// translated texts are the ones current at that moment.
        /// </summary>
        private static List<object> _priceTypes;

        public PromotionItemViewModel(PromotionItem item)
        {
            this.Item = item;
        }

        public PromotionItem Item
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
                return this.Item.IsConditional;
            }
            set { this.Item.IsConditional = value; OnPropertyChanged("IsConditional"); }
        }

        public bool IsConditionalPromotionAllowed
        {
            get
            {
                // Item.Item is the wrapped entry; a conditional promotion is allowed only when
                // that entry is not a group.
                return this.Item.Item.IsGroup == false;
            }
        }

        public decimal Value
        {
            get
            {
                return this.Item.Value;
            }
            // HasErrors is raised as well because its result depends on Value.
            set { this.Item.Value = value; OnPropertyChanged("Value"); OnPropertyChanged("HasErrors"); }
        }

        public bool HasErrors
        {
            get
            {
                // Worked cases: FixedPrice with Value 150 is valid, Discount with 150 is an error
                // because Discount accepts only 0 to 100 inclusive, and -1 is an error for both;
                // any other price type never reports an error.
                if (this.PriceType == PromotionPriceType.FixedPrice)
                {
                    return this.Value < 0;
                }
                else if (this.PriceType == PromotionPriceType.Discount)
                {
                    return this.Value < 0 || this.Value > 100;
                }

                return false;
            }
        }

        public string Name
        {
            get
            {
                return this.Item.Item.Name;
            }
        }

        public PromotionPriceType PriceType
        {
            get
            {
                return this.Item.PriceType;
            }
            set
            {
                this.Item.PriceType = value;
                // IsDiscountPriceTypeSelected and HasErrors both derive from PriceType, so
                // HasErrors can change here even when Value has not.
                OnPropertyChanged("PriceType");
                OnPropertyChanged("IsDiscountPriceTypeSelected");
                OnPropertyChanged("HasErrors");
            }
        }

        public bool IsDiscountPriceTypeSelected
        {
            get
            {
                return this.PriceType == PromotionPriceType.Discount;
            }
        }

        private IEnumerable<object> PriceTypeCollection
        {
            get
            {
                // Each enum value becomes an anonymous object with Text and Value; for Discount
                // the lookup key is Loyalty.Promotions.Promotion.Item.PriceType.Discount.
                foreach (PromotionPriceType type in ((PromotionPriceType[])Enum.GetValues(typeof(PromotionPriceType))).Cast<PromotionPriceType>())
                {
                    yield return new
                    {
                        Text = TranslationService.GetTranslation(string.Format("Loyalty.Promotions.Promotion.Item.PriceType.{0}", type.ToString())),
                        Value = type
                    };
                }
            }
        }

        public List<object> PriceTypes
        {
            get
            {
                // Built only on the first read by any instance; every later read returns the same
                // list object.
                if(_priceTypes == null)
                {
                    _priceTypes = new List<object>(this.PriceTypeCollection);
                }

                return _priceTypes;
            }
        }

        public PromotionConditionType ConditionType
        {
            get
            {
                return this.Item.Condition.ConditionType;
            }
            set
            {
                // Changes the existing Condition object in place rather than replacing it, so
                // Condition itself is not re-raised.
                this.Item.Condition.ConditionType = value;
                OnPropertyChanged("ConditionType");
                OnPropertyChanged("IsConditionLimited");
            }

        }

        public bool IsConditionLimited
        {
            get
            {
                return this.Item.Condition.ConditionType == PromotionConditionType.Limit;
            }
        }

        public PromotionItem.PromotionCondition Condition
        {
            get
            {
                return Item.Condition;
            }
            set
            {
                // A replacement condition can carry a different type, so ConditionType and
                // IsConditionLimited are raised alongside Condition.
                this.Item.Condition = value;
                OnPropertyChanged("ConditionType");
                OnPropertyChanged("Condition");
                OnPropertyChanged("IsConditionLimited");
            }
        }
    }
}
