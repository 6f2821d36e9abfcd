namespace Brinevex.Pos.Common.SalesHistory
{
    /// <summary>
    /// Puts another customer on the document, chosen on the customer page, which takes the screen's
    /// "Customer" transition.
    /// </summary>
    public class ChangeCustomerPlugin : SalesHistoryPluginBase
    {
        public ChangeCustomerPlugin() : base("Customer", 2, "/Brinevex.Pos.Presentation;component/Views/Invoices/SelectCustomer.xaml")
        {
        }
    }
}
