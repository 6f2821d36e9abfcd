/*
 * Checks whether an order line would take a product's stock below zero, and then passes the line,
 * asks the cashier to confirm, or requires a user holding the negative-quantity permission to
 * authorize. The outcome is reported through OnValidate rather than returned. In the authorization
 * case it arrives later, from the security service's AuthorizationCompleted event. Service
 * products, or a disabled stock-control switch, skip the check entirely.
 */
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Common;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Pos.Facade.Services;
using System;
using System.Linq;
using System.Windows;

namespace Brinevex.Pos.Stock
{
    public class StockItemValidator : OrderItemValidatorBase
    {
        /// <summary>
        /// Must match the key registered by StockControlSecurityKeyProvider.
        /// </summary>
        private const string SECURITY_KEY = "Stock.Control.NegativeQuantity";

        public override bool AllowMultiple
        {
            get
            {
                // True while stock control is off and false while it is on; NotAllowedMessage
                // supplies the translated text for the false case.
                return !Configuration<Config>.Instance.IsStockControlEnabled;
            }
        }

        public override string NotAllowedMessage
        {
            get
            {
                return TranslationService.GetTranslation("Stock.Control.NegativeQuantity.AllowMultiple.NotAllowed");
            }
        }

        public override void Validate(Order order, OrderItem item)
        {
            if (!Configuration<Config>.Instance.IsStockControlEnabled ||
                item.Product.IsService)
            {
                OnValidate(true);
                return;
            }

            // The services are resolved from the container on each call.
            var instance = BrinevexContainer.Resolve<IStockService>();

            var quantity = instance.GetStockQuantity(item.Product.Uid, 1);

            // Sums the unconfirmed lines of the same product that are already in the order, then
            // adds the new item. Example: unconfirmed lines of 2 and 1 plus a new item of 3 give
            // 6.
            var orderQuantity = order.Where(x => !x.IsConfirmed && x.Product.Uid.Equals(item.Product.Uid))
                .Sum(x => x.Quantity) + item.Quantity;

            // Adds the quantity that the order service reports as already ordered for this
            // product.
            var orderedQuantity = BrinevexContainer.Resolve<IOrderService>().GetOrderedQuantity(item.Product.Uid);

            // Sum for final order total
            var orderTotal = orderQuantity + orderedQuantity;

            // Equality passes. Stock of 6 against a total of 6 is accepted without a prompt, while
            // 5 against 6 goes on to the confirmation.
            if (quantity >= orderTotal)
            {
                OnValidate(true);
                return;
            }

            // The stock level comes first and the required total second, each with up to five
            // decimals and no trailing zeros, e.g. 2.5 and 6.
            string message = string.Format(
                            TranslationService.GetTranslation("Stock.Control.NegativeQuantity.Confirmation"),
                            quantity.ToString("0.#####"),
                            orderTotal.ToString("0.#####"));

            var result = BrinevexContainer.Resolve<IDialogService>().ShowDialog(
                            message,
                            TranslationService.GetTranslation("Stock.Control.NegativeQuantity.Title"),
                            MessageBoxButton.YesNo,
                            DialogType.Warning);

            // A null result or No rejects the line.
            if (result.HasValue && result.Value == true)
            {
                // A user who already holds the key passes at once. Otherwise the decision is
                // handed to the security service, and Validate returns without calling OnValidate.
                if (!Singleton<UserFacade>.Instance.IsAuthorized(SECURITY_KEY))
                {
                    var securityService = BrinevexContainer.GetInstance<ISecurityService>();

                    var payload = new AuthorizationPayload(SECURITY_KEY, false, false);
                    payload.UnauthorizedMessage = TranslationService.GetTranslation("Stock.Control.NegativeQuantity.PermissionDenied");
                    payload.Title = TranslationService.GetTranslation("Stock.Control.NegativeQuantity.Authorization.Title");

                    // Attached before Authorize, so a completion raised during that call is still
                    // received.
                    securityService.AuthorizationCompleted += OnAuthorizationCompleted;
                    securityService.Authorize(payload);

                    return;
                }

                OnValidate(true);
                return;
            }

            OnValidate(false);
        }

        /// <summary>
        /// Detaches from the sender first, so later authorizations on the same service do not reach
        /// this validator again, and then forwards the outcome.
        /// </summary>
        private void OnAuthorizationCompleted(object sender, AuthorizationEventArgs e)
        {
            ((ISecurityService)sender).AuthorizationCompleted -= OnAuthorizationCompleted;

            OnValidate(e.IsAuthorized);
        }
    }
}
