/*
 * Product with a quantity and its barcode values joined as text, such as "A, B"; the text is null
 * when there are no barcodes.
 */
using Brinevex.Pos.Core.Models;
using System.Linq;

namespace Brinevex.Pos.Management.Products.Models
{
    public class ImportedProduct : Product
    {
        public string BarcodesText
        {
            get
            {
                if (!Barcodes.Any())
                    return null;

                return string.Join(", ", Barcodes.Select(x => x.Value));
            }
        }

        public decimal? Quantity { get; set; }
    }
}
