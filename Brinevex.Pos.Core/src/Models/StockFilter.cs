using System.Collections.Generic;

namespace Brinevex.Pos.Core.Models
{
    /// <summary>
    /// Criteria for stock items; a criterion left unset does not filter.
    /// </summary>
    public class StockFilter
    {
        public IEnumerable<ProductGroup> ProductGroups { get; set; }

        public bool NegativeQuantities { get; set; }

        public bool NonZeroQuantities { get; set; }

        public bool ZeroQuantities { get; set; }

        public string Wildcard { get; set; }

        public string Barcode { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }
    }
}
