using System.Collections.Generic;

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
    }
}
