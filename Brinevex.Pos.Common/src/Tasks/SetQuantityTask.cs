/*
 * Lets the user change the current item's quantity through a numeric keyboard dialog. Execute only
 * shows the dialog; the workflow then waits for the keyboard. ValueChanged stores the new quantity
 * and moves forward, and Canceled reverts.
 */
using Brinevex.Common.Logging;
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Common.Views;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Workflow;
using System;
using System.Reflection;

namespace Brinevex.Pos.Common.Tasks
{
    public class SetQuantityTask : BrinevexWorkflowTask
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public override bool AcceptsBack
        {
            get { return false; }
        }

        public override void Execute()
        {
            OrderItem item = Context.GetVariable<OrderItem>("Item");

            // Guarded so that the message is not formatted when debug logging is off.
            if(logger.IsDebugEnabled)
                logger.Debug(string.Format("Set quantity for item: {0}", item.Product.Name));

            INumericKeyboard keyboard = BrinevexContainer.GetInstance<INumericKeyboard>();

            keyboard.Value = item.Quantity;
            keyboard.Title = TranslationService.GetTranslation("Order.Items.Quantity.Change");
            // The translated subtitle receives the product name as {0} and the current quantity as
            // {1}.
            keyboard.Subtitle = string.Format(TranslationService.GetTranslation("Order.Items.Quantity.Change.Product"), item.Product.Name, item.Quantity);

            keyboard.ValueChanged += OnKeyboardValueChanged;
            keyboard.Canceled += OnKeyboardCanceled;

            BrinevexContainer.Resolve<IDialogService>().ShowDialog(keyboard);
        }

        private void OnKeyboardCanceled(object sender, EventArgs e)
        {
            ClearKeyboardEventListeners((INumericKeyboard)sender);

            ChooseTransition(TransitionType.Revert);
        }

        private void OnKeyboardValueChanged(object sender, NumericKeyboardEventArgs e)
        {
            ClearKeyboardEventListeners((INumericKeyboard)sender);

            var item = Context.GetVariable<OrderItem>("Item");

            // The item is read again from the context, and the entered value passes through
            // ToValidQuantity before it replaces the quantity.
            item.Quantity = e.Value.ToValidQuantity();

            ChooseTransition();
        }

        /// <summary>
        /// Both handlers are detached whichever event fires, so a later event from the same
        /// keyboard cannot reach this task again or cause a second transition.
        /// </summary>
        private void ClearKeyboardEventListeners(INumericKeyboard sender)
        {
            sender.ValueChanged -= OnKeyboardValueChanged;
            sender.Canceled -= OnKeyboardCanceled;
        }
    }
}
