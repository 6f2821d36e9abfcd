namespace Brinevex.Pos.EInvoice.Ksa
{
    /// <summary>
    /// QR code position on invoice print.
    /// </summary>
    public enum QrCodePosition
    {
        /// <summary>
        /// For invoices, Top places the code in the report title.
        /// </summary>
        Top,
        /// <summary>
        /// For invoices, Bottom places the code under the report summary. Receipts ignore this
        /// setting.
        /// </summary>
        Bottom
    }
}
