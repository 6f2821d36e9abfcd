/*
 * Base class for document tasks. It exposes two workflow context variables as typed properties, so
 * the tasks pass the current document and a stored copy of it through the context rather than
 * through their own fields.
 */
using Brinevex.Pos.Core.Models;
using Brinevex.Workflow;

namespace Brinevex.Pos.Common.Tasks.Documents
{
    public abstract class DocumentTaskBase : Task
    {
        protected const string EXISTING_DOCUMENT = "ExistingDocument";

        protected Document Document
        {
            get
            {
                return Context.GetVariable<Document>("Document");
            }
            set
            {
                Context.SetVariable("Document", value);
            }
        }

        protected Document ExistingDocument
        {
            get
            {
                return Context.GetVariable<Document>(EXISTING_DOCUMENT);
            }
            set
            {
                // The literal here matches the EXISTING_DOCUMENT constant used by the getter, so
                // reads and writes hit the same key.
                Context.SetVariable("ExistingDocument", value);
            }
        }
    }
}
