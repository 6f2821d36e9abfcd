/*
 * Wraps a DocumentRepository and forwards inserting, updating and deleting a Document to it;
 * Delete passes only the document's Id.
 */
using Brinevex.Networking.Data;
using Brinevex.Pos.Core.Models;

internal class DocumentRepositoryOperations
{
    private DocumentRepository repository;

    public DocumentRepositoryOperations(DocumentRepository repo)
    {
        repository = repo;
    }

    internal void Insert(Document document)
    {
        repository.Insert(document);
    }

    internal void Update(Document document)
    {
        repository.Update(document);
    }

    internal void Delete(Document document)
    {
        repository.Delete(document.Id);
    }
}
