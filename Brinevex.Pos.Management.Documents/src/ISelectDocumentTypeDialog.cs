using Brinevex.Pos.Common.Views;

namespace Brinevex.Pos.Management.Documents
{
    /// <summary>
    /// Asks which type of document to create; the choice is published as a CreateDocumentEvent.
    /// </summary>
    public interface ISelectDocumentTypeDialog : IModalDialog
    {
    }
}
