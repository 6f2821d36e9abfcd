using System.Collections.Generic;
using System.Linq;

namespace Brinevex.Pos.Core.Models
{
    /// <summary>
    /// A group of products and subgroups.
    /// </summary>
    public class ProductGroup : PosItem
    {
        public override bool IsGroup => true;

        public List<PosItem> Items { get; set; } = new List<PosItem>();

        public bool HasImage => Image != null && Image.Length > 0;

        public void Add(PosItem item)
        {
            Items.Add(item);
        }

        /// <summary>
        /// The subgroups of this group and theirs, each followed by its own.
        /// </summary>
        public IEnumerable<PosItem> GetChildren()
        {
            return Items.OfType<ProductGroup>().SelectMany(x => x.GetChildren().Prepend(x));
        }
    }
}
