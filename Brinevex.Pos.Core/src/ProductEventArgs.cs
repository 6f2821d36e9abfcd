using Brinevex.Pos.Core.Models;
using System.ComponentModel;

namespace Brinevex.Pos.Core
{
    /// <summary>
    /// A product handled by the fiscal printer; a handler sets Cancel to stop the rest of the run.
    /// </summary>
    public class ProductEventArgs : CancelEventArgs
    {
        public Product Product { get; set; }
    }
}
