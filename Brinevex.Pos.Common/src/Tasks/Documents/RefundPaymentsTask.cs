/*
 * When MarkDocumentPaid is true, marks both the created document (by its Id) and the reference
 * document (by ReferenceDocumentId) as paid, but only if both values are present. It then moves
 * the workflow forward.
 */
using Brinevex.Pos.Core;
using Brinevex.Workflow;

namespace Brinevex.Pos.Common.Tasks.Documents
{
    public class RefundPaymentsTask : Task
    {
        public override void Execute()
        {
            if (Context.GetVariable<bool>("MarkDocumentPaid"))
            {
                object document = Context.GetVariable<Brinevex.Pos.Core.Models.Document>("Document")?.Id;
                var referenceDocument = Context.GetVariable("ReferenceDocumentId");

                if (document != null && referenceDocument != null)
                {
                    Singleton<Facade.DocumentFacade>.Instance.SetPaidStatus(document, PaidStatus.Paid);
                    Singleton<Facade.DocumentFacade>.Instance.SetPaidStatus(referenceDocument, PaidStatus.Paid);
                }
            }

            ChooseTransition();
        }
    }
}
