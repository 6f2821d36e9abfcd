namespace Brinevex.Pos.Management.Products.ViewModels
{
    /// <summary>
    /// Group-only tree used to pick product groups.
    /// </summary>
    public class ProductGroupsTreeViewViewModel : ProductItemsProviderViewModelBase
    {
        /// <summary>
        /// Always false for group selector
        /// </summary>
        protected override bool ShowProducts => false;

        public ProductGroupsTreeViewViewModel()
        {

        }
    }
}
