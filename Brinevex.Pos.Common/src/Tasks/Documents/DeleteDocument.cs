/*
 * Deletes the context document through the document facade and continues. On any exception it logs
 * the error, reports it to the context and transitions back.
 */
using Brinevex.Common.Logging;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Core.Validation;
using Brinevex.Pos.Facade.Services;
using Brinevex.Pos.Facade;
using System;
using Brinevex.Workflow;

namespace Brinevex.Pos.Common.Tasks.Documents
{
    public class DeleteDocument : DocumentTaskBase
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger<DeleteDocument>();

        public override void Execute()
        {
            try
            {
                // If this call throws, the forward transition below is skipped and the catch block
                // routes the workflow back.
                Singleton<DocumentFacade>.Instance.DeleteDocument(Document);

                // Next
                ChooseTransition();
            }
            catch (Exception ex)
            {
                logger.Error(ex);

                Context.OnError(this, ex);

                ChooseTransition(TransitionType.Back);
            }
        }
    }
}
