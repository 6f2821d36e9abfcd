/*
 * Saves the document held in the workflow context. It updates the document when the context action
 * is Update and inserts it for any other action, then moves the workflow on. Any exception is
 * logged, reported to the context and sends the workflow back.
 */
using Brinevex.Common.Logging;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Facade.Services;
using System;
using System.Linq;
using System.Reflection;
using Brinevex.Pos.Core.Models;
using Brinevex.Workflow;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Validation;

namespace Brinevex.Pos.Common.Tasks.Documents
{
    public class CreateDocumentTask : DocumentTaskBase
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The service is resolved from the container on every access; it is not cached.
        /// </summary>
        private IDocumentService Service => BrinevexContainer.Resolve<IDocumentService>();

        public override void Execute()
        {
            try
            {
                var document = Document;

                if (logger.IsDebugEnabled)
                {
                    // This message is built only when debug logging is on, because it formats
                    // every item. Each item gets one tab-indented line, so an item with quantity 2
                    // reads "2 x" followed by the item's text.
                    logger.Debug($"{Context.Action} document {document.Number} for order {document.OrderNumber}. Total: {document.Total}. Items:\n{string.Join("\n", document.Items.Select(x => $"\t{x.Quantity} x {x.ToString()}"))}");
                }

                if (Context.Action == WorkflowAction.Update)
                {
                    Service.UpdateDocument(document);
                }
                else
                {
                    Service.InsertDocument(document);
                }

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
