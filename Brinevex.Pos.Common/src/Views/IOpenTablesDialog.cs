using Brinevex.Pos.Core.Models;
using System.Collections.Generic;

namespace Brinevex.Pos.Common.Views
{
    /// <summary>
    /// Represents open order totals dialog.
    /// </summary>
    public interface IOpenTablesDialog
    {
        /// <summary>
        /// Gets or sets order total available.
        /// </summary>
        IEnumerable<OrderTotal> Items { get; set; }
    }
}
