/*
 * Asks the document facade to create a manufacture document for each item that still needs
 * manufacturing, then moves the workflow forward. Unlike the other document tasks it catches
 * nothing, so an exception from the facade leaves Execute without choosing a transition.
 */
using Brinevex.Common.Logging;
using System.Linq;
using System.Reflection;
using Brinevex.Workflow;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Core;

namespace Brinevex.Pos.Common.Tasks.Documents
{
    public class CreateManufacturesTask : DocumentTaskBase
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public override void Execute()
        {
            logger.Debug($"Execute auto manufacture for document {Document.Number}. Using document {Document.DocumentType.ManufactureDocumentTypeCode} for manufactures.");

            // An item is picked only if its product requires manufacture and the item is not yet
            // manufactured. ToList materialises the filter so that List.ForEach can run over it.
            Document.Items.Where(x => !x.IsManufactured && x.Product.IsManufactureRequired)
                .ToList().ForEach(delegate (DocumentItem item)
                {
                    logger.Debug($"Starting manufacture process for product \"{item.Product.Name}\". Quantity to produce: {item.Quantity}");

                    Singleton<Facade.DocumentFacade>.Instance.CreateManufactureDocument(Document, item);
                });

            ChooseTransition();
        }
    }
}
