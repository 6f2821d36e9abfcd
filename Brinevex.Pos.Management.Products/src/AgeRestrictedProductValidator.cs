using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Common;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Management.Products.Views.Dialogs;

namespace Brinevex.Pos.Management.Products
{
    /// <summary>
    /// AgeRestrictedProductValidator - validates age restricted products.
    /// </summary>
    public class AgeRestrictedProductValidator : OrderItemValidatorBase
    {
        /// <summary>
        /// NotAllowedMessage.
        /// </summary>
        public override string NotAllowedMessage
        {
            get
            {
                // There is no precise message for this product.
                return null;
            }
        }
        /// <summary>
        /// AllowRepeatRound.
        /// </summary>
        public override bool AllowRepeatRound => true;
        /// <summary>
        /// SkipOnVoid.
        /// </summary>
        public override bool SkipOnVoid => true;

        /// <summary>
        /// Validates the specified item.
        /// </summary>
        /// <param name="order">Order.</param>
        /// <param name="item">Item.</param>
        public override void Validate(Order order, OrderItem item)
        {
            var isAllowed = true;

            // Only a positive age limit asks for confirmation; null or zero lets the item through.
            if (item.Product.AgeRestriction != null && item.Product.AgeRestriction > 0)
            {
                // Blocks on a modal dialog until the cashier answers.
                var result = BrinevexContainer.Resolve<IDialogService>()
                    .ShowDialog(new AgeRestrictionDialog(item.Product.AgeRestriction.Value));

                // A closed or cancelled dialog returns null, which counts as refused.
                isAllowed = result.GetValueOrDefault();
            }

            // Reports the outcome even when no dialog was shown, so every item gets a result.
            OnValidate(isAllowed);
        }
    }
}
