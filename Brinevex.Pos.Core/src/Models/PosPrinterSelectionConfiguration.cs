using System.Collections.Generic;

namespace Brinevex.Pos.Core.Models
{
    /// <summary>
    /// A printer operation offered in the settings: its key and label, the printer types it can
    /// use and the current selection.
    /// </summary>
    public class PosPrinterSelectionConfiguration
    {
        public string Key { get; set; }

        public string DisplayName { get; set; }

        public IEnumerable<PosPrinterType> SupportedPrinterTypes { get; set; }

        public PosPrinterSelection Selection { get; set; }
    }
}
