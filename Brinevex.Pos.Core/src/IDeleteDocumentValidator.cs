/*
 * Plugin that validates a document and reports its outcome through the Validated event, not a
 * return value.
 */
using Brinevex.Modularity;
using Brinevex.Pos.Core.Models;
using System;

namespace Brinevex.Pos.Core
{
    public interface IDeleteDocumentValidator : IPlugin
    {
        event EventHandler<DeleteDocumentValidationEventArgs> Validated;

        void Validate(Document document);
    }

}
