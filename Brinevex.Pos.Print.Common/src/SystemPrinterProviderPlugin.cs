/*
 * Exposes the printers listed by PrintHelper as a printer provider for the Brinevex.Pos.Print
 * module; the list is fetched anew, lazily, each time Printers is enumerated, and Initialize does
 * nothing.
 */
using Brinevex.Modularity;
using Brinevex.Pos.Core;
using Brinevex.Pos.Print.Helpers;
using System.Collections.Generic;

namespace Brinevex.Pos.Print.Common
{
    [ModuleDependency("Brinevex.Pos.Print")]
    public class SystemPrinterProviderPlugin : IPrinterProvider
    {
        public IEnumerable<string> Printers 
        {
            get
            {
                foreach (var instance in PrintHelper.GetAvailablePrinters())
                {
                    yield return instance;
                }
            }
        }

        public void Initialize()
        {
            
        }
    }
}
