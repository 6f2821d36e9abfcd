using Brinevex.Pos.Core.Models;

namespace Brinevex.Pos.Common.Views
{
    /// <summary>
    /// Represents product search modal dialog.
    /// </summary>
    public interface IProductSearchDialog : IModalDialog
    {
        /// <summary>
        /// Gets the product chosen in the search.
        /// </summary>
        Product SelectedProduct { get; }
    }
}
