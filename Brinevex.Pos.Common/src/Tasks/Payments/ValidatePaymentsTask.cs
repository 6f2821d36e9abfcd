/*
 * Checks the context payments against a summary of the order. If a payment type requires a
 * customer and the order has none, a dialog is shown and the workflow takes the "CUSTOMER"
 * transition. Missing payments, or payments below the total to pay, send it back. So does an
 * overpayment whose change the change-allowed payments cannot cover. Otherwise it moves to Next.
 */
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Core.Validation;
using Brinevex.Workflow;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Brinevex.Pos.Common.Tasks.Payments
{
    public class ValidatePaymentsTask : BrinevexWorkflowTask
    {
        /// <summary>
        /// This flag is set when a customer is demanded and read back once during the next
        /// overpayment check.
        /// </summary>
        private const string IS_DIRECT_PAYMENT_VARIABLE_KEY = "QuickPayment";

        public override bool AcceptsBack => false;

        public override void Execute()
        {
            var order = Context.GetVariable<Order>("Order").GetSummary(false);
            var payments = Context.GetVariable<IEnumerable<Payment>>("PAYMENTS");

            if (IsCustomerRequired(payments))
            {
                ChooseTransition("CUSTOMER");
                return;
            }

            // Underpayment goes back without showing a dialog.
            if (payments == null || order.TotalToPay > payments.Sum(x => x.Amount))
            {
                ChooseTransition(TransitionType.Back);
            }
            else if (!IsAmountAndChangeValid(order, payments))
            {
                ChooseTransition(TransitionType.Back);
            }
            else
            {
                ChooseTransition(TransitionType.Next);
            }
        }

        private bool IsAmountAndChangeValid(Order order, IEnumerable<Payment> payments)
        {
            var totalToPay = order.TotalToPay;
            var totalGiven = payments.Sum(x => x.Amount);

            if (totalToPay < totalGiven)
            {
                // When the flag is still set, a customer discount exists and the only payment
                // allows no change, that payment is reduced to the total. For example, 100 against
                // 90 due becomes 90, so no change remains.
                if (Context.GetVariable<bool>(IS_DIRECT_PAYMENT_VARIABLE_KEY)
                    && Order.IsCustomerDiscountSet
                    && payments.Count() == 1
                    && !payments.First().PaymentType.IsChangeAllowed)
                {
                    // Set amount to order total
                    totalGiven = payments.First().Amount = totalToPay;
                }

                // The flag is cleared after one overpayment check, so the reduction above applies
                // only once.
                Context.SetVariable(IS_DIRECT_PAYMENT_VARIABLE_KEY, false);

                var change = totalGiven - totalToPay;

                // The change must be covered by change-allowed payments. With 90 due, a 100
                // payment that allows no change gives 10 of change against 0 and fails.
                if (payments.Where(x => x.PaymentType.IsChangeAllowed).Sum(x => x.Amount) < change)
                {
                    var validationMessage = TranslationService.GetTranslation(
                       "Payment.PaymentTypes.Validation.Change.Missing");
                    var validationDetails = TranslationService.GetTranslation(
                       "Payment.PaymentTypes.Validation.Change.Missing.Info");

                    BrinevexContainer.Resolve<IDialogService>().ShowDialog(validationDetails, validationMessage, MessageBoxButton.OK, DialogType.Error);
                    return false;
                }
            }

            return true;
        }

        private bool IsCustomerRequired(IEnumerable<Payment> payments)
        {
            // A null payments collection makes this null, so no customer is required.
            var requiringCustomerPayment = payments?.FirstOrDefault(x => x.PaymentType.IsCustomerRequired);

            if (requiringCustomerPayment != null && Order.Customer == null)
            {
                var validationMessage = TranslationService.GetTranslation(
                        "Payment.Customer.Required");
                var validationDetails = string.Format(TranslationService.GetTranslation(
                    "Payment.Customer.Required.Info"), requiringCustomerPayment.PaymentType.Name);

                BrinevexContainer.Resolve<IDialogService>().ShowDialog(validationDetails, validationMessage, MessageBoxButton.OK, DialogType.Error);

                Context.SetVariable("Customer.Required", true);
                // This flag is read back by IsAmountAndChangeValid on a later run of this task.
                Context.SetVariable(IS_DIRECT_PAYMENT_VARIABLE_KEY, true);

                return true;
            }

            return false;
        }
    }
}
