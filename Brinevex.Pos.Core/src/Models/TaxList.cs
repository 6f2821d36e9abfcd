using System;
using System.Collections.Generic;
using System.Linq;

namespace Brinevex.Pos.Core.Models
{
    /// <summary>
    /// Taxes of an item. Two lists are equal when they hold the same taxes in any order.
    /// </summary>
    public class TaxList : List<Tax>, ICloneable
    {
        public TaxList()
        {
        }

        public TaxList(IEnumerable<Tax> taxes) : base(taxes)
        {
        }

        /// <summary>
        /// Sum of the percentage rates as a fraction, e.g. 20% and 5% give 0.25.
        /// </summary>
        public decimal Rate => this.Where(x => !x.IsFixed).Sum(x => x.Rate) / 100;

        /// <summary>
        /// Sum of the fixed taxes per unit.
        /// </summary>
        public decimal FixedAmount => this.Where(x => x.IsFixed).Sum(x => x.Rate);

        public object Clone()
        {
            return new TaxList(this.Select(x => x.Clone() as Tax));
        }

        public override bool Equals(object obj)
        {
            return obj is TaxList other && Count == other.Count && this.All(x => other.Contains(x));
        }

        public override int GetHashCode()
        {
            return this.Aggregate(0, (hash, tax) => hash ^ tax.GetHashCode());
        }
    }
}
