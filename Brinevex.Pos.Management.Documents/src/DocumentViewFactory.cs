/*
 * Chooses the editor view from the document type's EditorType: Stocktake gets an inventory count
 * view, CreditNote a loss and damage view, and any other value the general document view.
 */
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Management.Documents;

namespace Brinevex.Pos.Management.Documents
{
    public class DocumentViewFactory
    {
        public static IDocumentView GetDocumentView(Document document)
        {
            switch(document.DocumentType.EditorType)
            {
                case Pos.Core.EditorType.Stocktake:
                    return new Views.InventoryCountView(document);
                case Pos.Core.EditorType.CreditNote:
                    return new Views.LossAndDamageDocumentView(document);
                default:
                    return new Views.DocumentView(document);
            }
        }
    }
}
