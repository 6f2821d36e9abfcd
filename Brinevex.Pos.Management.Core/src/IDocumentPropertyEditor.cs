namespace Brinevex.Pos.Management.Core
{
    /// <summary>
    /// An editor shown in a document's flyout (an item or a payment) under its title.
    /// </summary>
    public interface IDocumentPropertyEditor
    {
        string Title { get; set; }
    }
}
