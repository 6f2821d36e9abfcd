/*
 * Shared base for group and product rows in the catalog tree. Each row has a selection flag, a
 * link to its parent group, a name, and a Rank that is read from and written to the underlying
 * PosItem. RankDisplay shows Rank counted from one, so a Rank of 0 displays as 1. Subclasses
 * supply Name and Item, and Rank needs Item to be non-null.
 */
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.ViewModels;

namespace Brinevex.Pos.Management.Products.ViewModels
{
    public abstract class ProductEntityViewModelBase : ValidatedViewModel
    {
        private bool _isSelected;

        public bool IsSelected
        {
            get
            {
                return this._isSelected;
            }
            set
            {
                this._isSelected = value;

                OnPropertyChanged(nameof(IsSelected));
            }
        }

        public ProductGroupViewModel ParentGroup { get; set; }

        public int Rank
        {
            get
            {
                return this.Item.Rank;
            }
            set
            {
                this.Item.Rank = value;

                OnPropertyChanged(nameof(Rank));
                // RankDisplay is derived from Rank, so it is notified together with it.
                OnPropertyChanged(nameof(RankDisplay));
            }
        }

        public int RankDisplay
        {
            get
            {
                return this.Rank + 1;
            }
        }

        public override string ToString()
        {
            return this.Name;
        }

        public abstract string Name
        {
            get;
            set;
        }

        public abstract PosItem Item
        {
            get;
        }
    }
}
