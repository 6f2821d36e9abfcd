/*
 * Lets the user change an order item's price through a numeric keyboard dialog, writing each
 * entered value to the item while the dialog is open. The keyboard starts at the current display
 * price. Unless negative prices are allowed, its minimum is the fixed tax amount under
 * tax-inclusive pricing, or zero otherwise. Confirming takes the default transition, and any other
 * result goes backward.
 */
using Brinevex.Common.Text;
using Brinevex.Common.Logging;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Common.Views;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Workflow;
using System.Reflection;

namespace Brinevex.Pos.Common.Tasks
{
    public class ChangePriceTask : BrinevexWorkflowTask
    {
        static ILogger logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        
        public override bool AcceptsBack
        {
            get
            {
                return false;
            }
        }

        public override void Execute()
        {
            var item = Context.GetVariable<OrderItem>("Item");

            if(logger.IsDebugEnabled) logger.Debug(string.Format("Change price for item: {0}", item.Product.Name));

            INumericKeyboard numericKeyboard = BrinevexContainer.GetInstance<INumericKeyboard>();
            numericKeyboard.Value = item.PriceDisplay.Round();
            numericKeyboard.AllowNegativeValue = ApplicationData.Instance.AllowNegativePrices;
            if(!ApplicationData.Instance.AllowNegativePrices)
            {
                numericKeyboard.MinValue = ApplicationData.Instance.UseTaxInclusiveSalesPrice ? item.Taxes.FixedAmount : decimal.Zero;
            }
            numericKeyboard.Title = TranslationService.GetTranslation("Order.Items.Price.Change");
            numericKeyboard.Subtitle =  string.Format(TranslationService.GetTranslation("Order.Items.Price.Change.Product"), item.Product.Name, item.PriceDisplay.Round());

            // The handler updates the item on every value change, so the price is already applied
            // when the dialog closes; it is detached afterwards so the keyboard instance no longer
            // calls into this task.
            numericKeyboard.ValueChanged += OnKeyboardValueChanged;

            bool? isValid = BrinevexContainer.Resolve<IDialogService>().ShowDialog(numericKeyboard);

            numericKeyboard.ValueChanged -= OnKeyboardValueChanged;

            // A null result, meaning the dialog closed without a decision, counts as not
            // confirmed.
            if (isValid.GetValueOrDefault())
            {
                this.ChooseTransition();
            }
            else
            {
                this.ChooseTransition(TransitionType.Backward);
            }
        }

        private void OnKeyboardValueChanged(object sender, NumericKeyboardEventArgs e)
        {
            var item = Context.GetVariable<OrderItem>("Item");
            // Under tax-inclusive pricing the entered value becomes the price through
            // ToValidPrice; otherwise it passes through the tax handler's GetPriceAfterTax
            // together with the item's taxes.
            item.Price = ApplicationData.Instance.UseTaxInclusiveSalesPrice ? e.Value.ToValidPrice() : TaxHandlerResolver.GetInstance().GetPriceAfterTax(e.Value, item.Taxes);
        }
    }
}
