using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using System;

namespace Brinevex.Pos.Facade.Services
{
    /// <summary>
    /// Maps printer selections by key to their printer settings.
    /// </summary>
    public interface IPrinterProviderService
    {
        /// <summary>
        /// Stores a printer selection.
        /// </summary>
        void SaveSelection(PosPrinterSelection selection);

        /// <summary>
        /// Removes a printer selection by id.
        /// </summary>
        void DeleteSelection(object id);

        /// <summary>
        /// Looks a selection up by its key.
        /// </summary>
        PosPrinterSelection GetPrinterSelection(string key);

        /// <summary>
        /// Lookup by printer name is kept only for older callers; prefer the overload taking a
        /// selection.
        /// </summary>
        [Obsolete("Get printer settings by printer selection id")]
        PosPrinterSettings GetPosPrinter(string printerName);

        /// <summary>
        /// Get printer settings for specified selection.
        /// </summary>
        PosPrinterSettings GetPosPrinter(PosPrinterSelection selection);

        /// <summary>
        /// Save printer settings for specified selection.
        /// </summary>
        void Save(PosPrinterSelection selection, PosPrinterSettings settings);
    }
}
