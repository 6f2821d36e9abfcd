/*
 * String constants forming dotted keys under a GuidedTour prefix, in Management and Layout groups.
 */
namespace Brinevex.Pos.Core
{
    public static class GuidedTours
    {
        public const string PRODUCTS_MENU = "GuidedTour.Management.Products";
        /// <summary>
        /// Each Add key extends its menu key by one segment, and ADD_DOCUMENT_ITEM extends
        /// ADD_DOCUMENT again.
        /// </summary>
        public const string ADD_PRODUCT = "GuidedTour.Management.Products.Add";
        public const string CUSTOMERS_MENU = "GuidedTour.Management.Customers";
        public const string ADD_CUSTOMER = "GuidedTour.Management.Customers.Add";
        public const string DOCUMENTS_MENU = "GuidedTour.Management.Documents";
        public const string ADD_DOCUMENT = "GuidedTour.Management.Documents.Add";
        public const string VIEW_DOCUMENTS = "GuidedTour.Management.Documents.View";
        public const string ADD_DOCUMENT_ITEM = "GuidedTour.Management.Documents.Add.Item";
        public const string SEARCH_PRODUCTS_BOX = "GuidedTour.Layout.SearchBox";
        /// <summary>
        /// These last two keys drop the dotted prefix and use their own constant names as the
        /// value.
        /// </summary>
        public const string MANAGEMENT_MENU = "MANAGEMENT_MENU";
        public const string MAIN_MENU = "MAIN_MENU";
    }
}
