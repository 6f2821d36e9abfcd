/*
 * Runs the PosDocumentTask document creation with the default refund document type instead. That
 * type is fetched once and kept in its own static field, separate from the base class cache.
 */
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Services;

namespace Brinevex.Pos.Common.Tasks.Documents
{
    public class RefundDocumentTask : PosDocumentTask
    {
        private static DocumentType refundDocumentType;

        protected override DocumentType GetDocumentType()
        {
            if(refundDocumentType == null)
            {
                refundDocumentType = BrinevexContainer.Resolve<IDocumentService>().GetDefaultRefundDocumentType();
            }

            return refundDocumentType;
        }
    }
}
