using Brinevex.Pos.Core.Models;
using Brinevex.Pos.ViewModels;

namespace Brinevex.Pos.Management.Documents.ViewModels
{
    /// <summary>
    /// A product whose cost price a document changes; only the selected ones are changed.
    /// </summary>
    public class ProductCostViewModel : ViewModelBase
    {
        private bool _isSelected = true;

        public ProductCostViewModel(Product product)
        {
            Product = product;
        }

        public Product Product { get; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }
    }
}
