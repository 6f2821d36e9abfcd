using System;

namespace Brinevex.Pos.Core.Models
{
    /// <summary>
    /// A discount of an item or a whole document: a percentage or a fixed amount. Two discounts
    /// are equal when value, type and apply rule match.
    /// </summary>
    public class Discount : ICloneable
    {
        public Discount()
        {
        }

        public Discount(decimal value)
        {
            Value = value;
        }

        public Discount(decimal value, DiscountType discountType, DiscountApplyRule discountApplyRule) : this(value)
        {
            DiscountType = discountType;
            DiscountApplyRule = discountApplyRule;
        }

        /// <summary>
        /// A new empty discount; each call gives its own instance.
        /// </summary>
        public static Discount Default => new Discount();

        public decimal Value { get; set; }

        public DiscountType DiscountType { get; set; }

        public DiscountApplyRule DiscountApplyRule { get; set; }

        public bool IsFixedDiscount => DiscountType == DiscountType.Fixed;

        public bool IsSet()
        {
            return Value != decimal.Zero;
        }

        public decimal GetValue()
        {
            return Value;
        }

        /// <summary>
        /// Clears the value and type; the apply rule is kept.
        /// </summary>
        public void Reset()
        {
            Value = decimal.Zero;
            DiscountType = DiscountType.Percent;
        }

        public void CopyFrom(Discount other)
        {
            Value = other.Value;
            DiscountType = other.DiscountType;
            DiscountApplyRule = other.DiscountApplyRule;
        }

        public object Clone()
        {
            return MemberwiseClone();
        }

        public override bool Equals(object obj)
        {
            return obj is Discount other && Value == other.Value && DiscountType == other.DiscountType && DiscountApplyRule == other.DiscountApplyRule;
        }

        public override int GetHashCode()
        {
            return (Value, DiscountType, DiscountApplyRule).GetHashCode();
        }

        /// <summary>
        /// For example 10% or 2.50.
        /// </summary>
        public override string ToString()
        {
            return IsFixedDiscount ? Value.ToString("N2") : Value.ToString("0.##") + "%";
        }
    }
}
