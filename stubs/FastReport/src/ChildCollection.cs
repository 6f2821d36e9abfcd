// Stand-in for FastReport's object collections (pages, bands, objects): adding an object makes
// the owner its parent, removing it clears the parent.
using System.Collections.ObjectModel;

namespace FastReport
{
    public class ChildCollection<T> : Collection<T> where T : Base
    {
        private readonly Base owner;

        internal ChildCollection(Base owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, T item)
        {
            if (item.Parent != owner)
            {
                item.Parent?.RemoveChild(item);
                item.Parent = owner;
            }

            base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            this[index].Parent = null;
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (var item in this)
            {
                item.Parent = null;
            }

            base.ClearItems();
        }
    }
}
