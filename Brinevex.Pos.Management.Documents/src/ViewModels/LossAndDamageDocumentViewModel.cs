using Brinevex.Pos.Core.Models;
using System.Collections.Generic;

namespace Brinevex.Pos.Management.Documents.ViewModels
{
    /// <summary>
    /// A loss and damage (or stock count) document: items only, listed as Items.
    /// </summary>
    public class LossAndDamageDocumentViewModel : DocumentViewModel
    {
        public List<DocumentItem> Items => Document?.Items;

        protected override void OnItemsChanged()
        {
            base.OnItemsChanged();
            OnPropertyChanged(nameof(Items));
        }
    }
}
