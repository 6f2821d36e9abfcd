/*
 * Tax definition whose rate is a percentage or a fixed amount. Equals and GetHashCode use the same
 * fields, so equal taxes hash alike. RateEquals compares the rate fields without Id. IsEnabled
 * takes part in neither.
 */
using Brinevex.Pos.Core.Validation.Attributes;
using System;

namespace Brinevex.Pos.Core.Models
{
    [LanguageKeyPrefix("Management.Products.Taxes.Tax")]
    public class Tax : ICloneable, IDisposable
    {
        public object Id { get; set; }

        [MaxLength(10)]
        public string Code { get; set; }

        [MaxLength(30)]
        public string Name { get; set; }

        public decimal Rate { get; set; }

        public bool IsFixed { get; set; }

        public bool IsTaxOnTotal { get; set; }

        /// <summary>
        /// The format drops trailing zeros and appends % only when the tax is not fixed: 25.00
        /// gives "25%", and a fixed 1.50 gives "1.5".
        /// </summary>
        public string RateDisplay => Rate.ToString("0.#############################") + (IsFixed ? "" : "%");

        public bool IsEnabled { get; set; } = true;

        public override int GetHashCode()
        {
            return (Id, Code, Rate, Name, IsFixed, IsTaxOnTotal).GetHashCode();
        }

        public object Clone()
        {
            // Shallow copy, so reference-typed members such as Id are shared with the original.
            return this.MemberwiseClone();
        }

        public override string ToString()
        {
            return $"{Name} ({RateDisplay})";
        }

        public bool RateEquals(Tax other)
        {
            if (other == null)
            {
                return false;
            }

            // Ignores Id, so two separately stored taxes with the same rate, code and flags and a
            // name differing only in case match here but not in Equals.
            return Rate == other.Rate &&
                Code == other.Code &&
                IsFixed == other.IsFixed &&
                IsTaxOnTotal == other.IsTaxOnTotal &&
                Name.Equals(other.Name, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (!(obj is Tax))
            {
                return false;
            }

            if (this.Id == null && ((Models.Tax)obj).Id != null)
            {
                return false;
            }

            if (this.Id != null && ((Models.Tax)obj).Id == null)
            {
                return false;
            }

            // Two null Ids pass the == check; two boxed 5s fail == but pass Equals. Name is
            // compared case-sensitively here.
            if (this.Id == ((Models.Tax)obj).Id || this.Id.Equals(((Models.Tax)obj).Id))
            {
                return this.Rate == ((Models.Tax)obj).Rate &&
                    this.Name == ((Models.Tax)obj).Name &&
                    this.IsFixed == ((Models.Tax)obj).IsFixed &&
                    this.IsTaxOnTotal == ((Tax)obj).IsTaxOnTotal &&
                    this.Code == ((Models.Tax)obj).Code;
            }

            return false;
        }

        public void Dispose()
        {
            // Only suppresses finalization and releases nothing else.
            GC.SuppressFinalize(this);
        }
    }
}
