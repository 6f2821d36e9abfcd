/*
 * Loads the stored version of the context document by its Id and puts it in the ExistingDocument
 * context variable for later tasks to read. Failures are logged, reported to the context and send
 * the workflow back.
 */
using Brinevex.Common.Logging;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Facade.Services;
using System;
using System.Reflection;

namespace Brinevex.Pos.Common.Tasks.Documents
{
    public class GetExistingDocumentTask : DocumentTaskBase
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public override void Execute()
        {
            try
            {
                logger.Debug($"Update document {Document.Number} started. Getting existing document.");

                ExistingDocument = BrinevexContainer.Resolve<IDocumentService>().GetDocument(Document.Id);

                ChooseTransition();
            }
            catch (Exception ex)
            {
                logger.Error(ex);

                Context.OnError(this, ex);

                ChooseTransition(Workflow.TransitionType.Back);
            }
        }
    }
}
