using Brinevex.Modularity;
using Brinevex.Pos.Core;
using Brinevex.Pos.Print.Helpers;
using System.Collections.Generic;

namespace Brinevex.Pos.Print
{
    /// <summary>
    /// Provider class for system printers. This handles all system provided printers.
    /// </summary>
    public class SystemPrinterProviderPlugin : IPrinterProvider
    {
        /// <summary>
        /// Enumerated lazily, so each enumeration queries the system printers again.
        /// </summary>
        public IEnumerable<string> Printers
        {
            get
            {
                foreach (var item in PrintHelper.GetAvailablePrinters())
                {
                    yield return item;
                }
            }
        }

        public void Initialize()
        {

        }
    }
}
