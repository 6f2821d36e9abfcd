/*
 * A Product read from an import, with an optional quantity and the raw imported columns.
 */
using System.Collections.Specialized;
using System.Linq;

namespace Brinevex.Pos.Core.Models.Import
{
    public class ImportedProduct : Product
    {
        public string BarcodesText
        {
            get
            {
                // Returns null rather than an empty string when there are no barcodes; otherwise
                // it joins the values, so barcodes 111 and 222 give "111, 222".
                if (!Barcodes.Any())
                {
                    return null;
                }

                return string.Join(", ", Barcodes.Select(x => x.Value));
            }
        }

        public decimal? Quantity { get; set; }

        /// <summary>
        /// Gets or sets imported columns.
        /// </summary>
        public NameValueCollection Columns { get; set; }
    }
}
