namespace Brinevex.Pos.Core.Models
{
    /// <summary>
    /// The printer chosen for an operation, such as receipts, identified by Key.
    /// </summary>
    public class PosPrinterSelection
    {
        public object Id { get; set; }

        public string Key { get; set; }

        public string PrinterName { get; set; }

        public bool IsEnabled { get; set; }
    }
}
