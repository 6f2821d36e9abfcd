/*
 * Hooks moving-average pricing into the application through events. On initialization it
 * subscribes to document saves and to boolean user-data queries. Saved purchase documents are
 * passed to the manager while the feature is enabled. The manager's messages are copied back onto
 * the save payload. The enabled flag is also answered when a query asks for it by property name.
 */
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Core;

namespace Brinevex.Pos.MovingAveragePrice
{
    [Module(Name = "Brinevex.Pos.MovingAveragePrice")]
    [MinVersion(MIN_VERSION)]
    [LocalizedAssemblyLocation("Modules\\Brinevex.Pos.MovingAveragePrice\\Lang")]
    public class MovingAveragePriceModule : LocalizedModule
    {
        /// <summary>
        /// Also used as the minimum version of the recalculation plugin.
        /// </summary>
        public const string MIN_VERSION = "1.36.0.1";
        public const string MOVING_AVERAGE_PRICE_APP_PROPERTY = "MovingAveragePrice.Enabled";
        private const string IS_MOVING_AVERAGE_PRICE_ENABLED_PROPERTY = "IsMovingAveragePriceEnabled";

        /// <summary>
        /// One manager per module instance, so its lazily resolved services are shared by both
        /// event handlers.
        /// </summary>
        private MovingAveragePriceManager manager = new MovingAveragePriceManager();

        public override void Initialize()
        {
            EventAggregator.Instance.GetEvent<DocumentSavedEvent>().Subscribe(OnDocumentSaved);
            EventAggregator.Instance.GetEvent<UserDataQueryEvent<bool>>().Subscribe(OnUserDataQuery);
        }

        /// <summary>
        /// Only the matching property name is answered; it is marked handled so the querying side
        /// knows the value came from here.
        /// </summary>
        private void OnUserDataQuery(UserDataQueryPayload<bool> obj)
        {
            if (obj.PropertyName == IS_MOVING_AVERAGE_PRICE_ENABLED_PROPERTY)
            {
                obj.IsHandled = true;
                obj.Data = this.manager.Service.IsMovingAveragePriceEnabled;
            }
        }

        /// <summary>
        /// Non-purchase documents and a disabled feature are ignored. The request sets no product,
        /// so every product on the document is processed.
        /// </summary>
        private void OnDocumentSaved(DocumentPayload payload)
        {
            if (this.manager.Service.IsMovingAveragePriceEnabled)
            {
                if (Singleton<Facade.DocumentFacade>.Instance.IsPurchase(payload.Document.DocumentType))
                {
                    // When the configuration updates sale price on cost change, the markup is kept
                    // and the sale price moves; otherwise the sale price is kept and the markup
                    // moves.
                    var result = this.manager.Process(new Models.MovingAveragePriceChangeRequest
                    {
                        Document = payload.Document,
                        PriceChangeOption = Configuration<Management.Documents.Config>.Instance.UpdateSalePriceOnCostPriceChange ?
                                                MovingAveragePriceChangeOption.MarkupStaysTheSame :
                                                MovingAveragePriceChangeOption.SalePriceStaysTheSame
                    });

                    // The null-conditional check skips a result with no message list as well as an
                    // empty one.
                    if(result.Messages?.Count > 0)
                    {
                        result.Messages.ForEach(message =>
                        {
                            payload.AddMessage(message);
                        });
                    }
                }
            }
        }
    }
}
