using Brinevex.Common.Text;
using Brinevex.Pos.Core.Models;

namespace Brinevex.Pos.Management.Products.ViewModels
{
    /// <summary>
    /// The group that holds the products a search found; it is listed beside the product groups
    /// while a search is shown.
    /// </summary>
    public class SearchResultViewModel : ProductGroupViewModel
    {
        public SearchResultViewModel()
            : base(new ProductGroup { Name = TranslationService.GetTranslation("Management.Products.Search.Results") })
        {
        }
    }
}
