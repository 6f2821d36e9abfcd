using Brinevex.Pos.Core;

namespace Brinevex.Pos.Management.Products
{
    /// <summary>
    /// An editor panel that creates or edits one item.
    /// </summary>
    public interface ICreateEditView
    {
        EditMode EditMode { get; set; }
    }
}
