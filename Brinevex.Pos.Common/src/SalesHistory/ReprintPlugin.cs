using Brinevex.Pos.Core;

namespace Brinevex.Pos.Common.SalesHistory
{
    /// <summary>
    /// Prints the document again: a cash receipt, or the refund slip of a refund.
    /// </summary>
    public class ReprintPlugin : SalesHistoryPluginBase
    {
        public ReprintPlugin() : base("CashReceipt", 0, securityKey: Constants.SECURITY_KEY_REPRINT_RECEIPT)
        {
        }
    }
}
