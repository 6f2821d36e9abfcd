/*
 * Prints three service documents as plain text on EscPos printers: an estimate for an order, a
 * kitchen ticket for a round of order items, and a user cash-out report. Each public method prints
 * the whole document once per configured copy, and each copy is wrapped in BeginJob and EndJob on
 * the printer. The text is collected in a StringBuilder and sent in one Print call by
 * PrintTextWithFooter. The optional bitmap and a centered header are printed directly before that
 * text, and a centered footer after it. Amounts are right-aligned by padding with spaces up to
 * printer.Settings.PaperWidth, which is used as a character count.
 */
using System;
using System.Linq;
using System.Text;
using Brinevex.Common.Text;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;

namespace Brinevex.Pos.Print.Common.Handlers
{
    /// <summary>
    /// Generic EscPos handler for service printing.
    /// </summary>
    public class EscPosServicePrinterHandler : IServicePrinterHandler
    {
        #region IServicePrinterHandler Members

        /// <summary>
        /// Prints the estimate once per copy. Each line shows the summary item's quantity, price,
        /// discount and total, and the grand total is taken from order.Total.
        /// </summary>
        public void PrintEstimate(Order order, IPrinter printer)
        {
            // Each copy is a separate job and its text is rebuilt, so the printed time is read
            // again for every copy.
            for (int i = 0; i < printer.Settings.NumberOfCopies; i++)
            {
                printer.BeginJob();

                var estimate = new StringBuilder();

                // We do not send templates with service.
                if (printer.Settings.PrintBitmap)
                {
                    // The bitmap is sent straight to the printer before any buffered text, so it
                    // always sits above the header.
                    printer.PrintBitmap();
                }

                if (!string.IsNullOrEmpty(printer.Settings.Header))
                {
                    // A centered header is printed at once, wrapped and aligned. Any other
                    // alignment is appended to the buffer as plain text.
                    if (printer.Settings.HeaderAlignment == PrintLineAlignment.Center)
                    {
                        printer.PrintLine(printer.WrapText(printer.Settings.Header), printer.Settings.HeaderAlignment);
                    }
                    else
                    {
                        estimate.AppendLine(printer.Settings.Header);
                    }
                }

                // The translations are format strings whose {0} takes the value. The user is the
                // one logged into the session, not one stored on the order.
                estimate.AppendLine(string.Format(TranslationService.GetTranslation("Order.Print.User"), Session.Get<User>().FullName));
                estimate.AppendLine(string.Format(TranslationService.GetTranslation("Order.Print.Number"), order.OrderNumber));
                // The timestamp is the moment of printing, in the current culture's short date and
                // time formats.
                estimate.AppendLine(string.Format(TranslationService.GetTranslation("Order.Print.Time"), string.Format("{0} {1}", DateTime.Now.ToShortDateString(), DateTime.Now.ToShortTimeString())));

                estimate.AppendLine(printer.Separator('-'));

                // Discounts are kept out of the names because each price line below adds its own
                // discount.
                var summary = order.GetSummary(includeDiscountInNames: false);

                foreach (var item in summary)
                {
                    estimate.AppendLine(item.Product.Name);

                    // Prints up to five decimals with no trailing zeros: 2 prints as 2 and 1.25 as
                    // 1.25.
                    var quantity = item.Quantity.ToString("0.#####");

                    var total = item.Total.ToString("N2");

                    string priceString = string.Format("{0}x {1}", quantity, item.Price.ToString("N2"));

                    if (item.Discount.IsSet())
                    {
                        // A percent discount prints with up to two decimals and a percent sign,
                        // and any other type prints as an amount, for example '2x 4.50 (-10%)'.
                        priceString = string.Format("{0} (-{1})", priceString, item.Discount.DiscountType == DiscountType.Percent ? string.Format("{0}%", item.Discount.Value.ToString("0.##")) : item.Discount.Value.ToString("N2"));
                    }

                    // Padding that pushes the total to the right edge. With a width of 32, '2x
                    // 4.50' (7) and '9.00' (4) give 21 spaces and a 32-character line. At zero or
                    // below no spaces are added, and the total follows the price text directly.
                    var whitespace = printer.Settings.PaperWidth - priceString.Length - total.Length;

                    estimate.AppendLine(string.Format("{0}{1}{2}", priceString, whitespace > 0 ? new string(' ', whitespace) : string.Empty, total));
                }

                estimate.AppendLine(new string('=', printer.Settings.PaperWidth));

                var totalAmountFormatted = order.Total.ToString("N2");

                var totalString = TranslationService.GetTranslation("Order.Print.Estimate.Total");

                var totalWhitespace = printer.Settings.PaperWidth - totalString.Length - totalAmountFormatted.Length;

                // The grand total is right-aligned the same way, with the translated label on the
                // left.
                estimate.AppendLine(string.Format("{0}{1}{2}", totalString, totalWhitespace > 0 ? new string(' ', totalWhitespace) : string.Empty, totalAmountFormatted));

                estimate.AppendLine(printer.Separator('='));

                // Must run before EndJob, because it sends the buffered text and the footer within
                // the open job.
                PrintTextWithFooter(printer, estimate);

                printer.EndJob();
            }
        }

        /// <summary>
        /// Prints the ticket for one round of items. The order and round numbers come from the
        /// first item, so items must not be empty.
        /// </summary>
        public void PrintKitchenTicket(System.Collections.Generic.IEnumerable<OrderItem> items, IPrinter printer)
        {
            for (int i = 0; i < printer.Settings.NumberOfCopies; i++)
            {
                printer.BeginJob();
                // The finally makes EndJob run for each BeginJob, even when building or printing
                // the ticket throws.
                try
                {

                var kitchenTicket = new StringBuilder();

                // We do not send templates with service.
                if (printer.Settings.PrintBitmap)
                {
                    printer.PrintBitmap();
                }

                if (!string.IsNullOrEmpty(printer.Settings.Header))
                {
                    if (printer.Settings.HeaderAlignment == PrintLineAlignment.Center)
                    {
                        printer.PrintLine(printer.WrapText(printer.Settings.Header), printer.Settings.HeaderAlignment);
                    }
                    else
                    {
                        kitchenTicket.AppendLine(printer.Settings.Header);
                    }
                }

                kitchenTicket.AppendLine(new string('*', 5));
                kitchenTicket.AppendLine(printer.Separator('-'));

                kitchenTicket.AppendLine(string.Format(TranslationService.GetTranslation("Order.Print.User"), Session.Get<User>().FullName));
                // First is called twice on the sequence, and with no items it throws
                // InvalidOperationException.
                kitchenTicket.AppendLine(string.Format(TranslationService.GetTranslation("Order.Print.Kitchen.NumberAndRound"), items.First().OrderNumber, items.First().RoundNumber));
                kitchenTicket.AppendLine(string.Format(TranslationService.GetTranslation("Order.Print.Time"), string.Format("{0} {1}", DateTime.Now.ToShortDateString(), DateTime.Now.ToShortTimeString())));

                kitchenTicket.AppendLine(new string('-', printer.Settings.PaperWidth));

                foreach (var item in items)
                {
                    var quantity = item.Quantity.ToString("0.#####");

                    // Three columns are reserved beside the name and quantity for the '* ' marker.
                    // With width 32, 'Soup' and '2' give 24 spaces, so the line is 'Soup', the
                    // spaces, then '* 2'.
                    int whitespace = printer.Settings.PaperWidth - item.Product.Name.Length - quantity.Length - 3;

                    kitchenTicket.AppendLine(String.Format("{0}{1}* {2}", item.Product.Name, whitespace > 0 ? new string(' ', whitespace) : string.Empty, quantity));

                    if (!string.IsNullOrEmpty(item.Comment))
                    {
                        // A comment goes on its own indented line under its item. Null or empty
                        // comments are skipped.
                        kitchenTicket.AppendLine(string.Format(" -> {0}", item.Comment));
                    }
                }

                PrintTextWithFooter(printer, kitchenTicket);
                }
                finally
                {
                    printer.EndJob();
                }
            }
        }

        /// <summary>
        /// Prints one shift's payment totals for the given register, signed off by the session
        /// user.
        /// </summary>
        public void PrintCashOutReport(ShiftReport report, CashRegister cashRegister, IPrinter printer)
        {
            for (int i = 0; i < printer.Settings.NumberOfCopies; i++)
            {
                printer.BeginJob();

                // We do not send templates with service.
                if (printer.Settings.PrintBitmap)
                {
                    printer.PrintBitmap();
                }

                var cashOutReport = new StringBuilder();

                if (!string.IsNullOrEmpty(printer.Settings.Header))
                {
                    if (printer.Settings.HeaderAlignment == PrintLineAlignment.Center)
                    {
                        printer.PrintLine(printer.WrapText(printer.Settings.Header), printer.Settings.HeaderAlignment);
                    }
                    else
                    {
                        cashOutReport.AppendLine(printer.Settings.Header);
                    }
                }

                // Uses the session's business day rather than today's date.
                var subHeaderText = string.Format("{0}, {1}", cashRegister.Name, GetBusinessDateString());

                cashOutReport.AppendLine(printer.CenteredText(TranslationService.GetTranslation("Closing.Print.User.Report.Header")));
                cashOutReport.AppendLine();
                cashOutReport.AppendLine(printer.CenteredText(subHeaderText));
                // The '=' underline matches the subheader's length, and each of the two lines is
                // centered on its own.
                cashOutReport.AppendLine(printer.CenteredText(new string('=', subHeaderText.Length)));

                var whitespace = 0;

                // Payments.
                foreach (var item in report.Payments)
                {
                    cashOutReport.AppendLine(GetPaymentLine(item, printer));
                }

                cashOutReport.AppendLine(printer.Separator('='));

                var totalString = TranslationService.GetTranslation("Closing.Print.User.Report.Total");

                // The +1 is the colon after the label, so the amount ends at the right edge.
                whitespace = printer.Settings.PaperWidth - (totalString.Length + 1) - report.Total.ToString("N2").Length;

                cashOutReport.AppendLine(string.Format("{0}:{1}{2}", totalString, whitespace > 0 ? new string(' ', whitespace) : string.Empty, report.Total.ToString("N2")));

                cashOutReport.AppendLine(printer.Separator('='));

                cashOutReport.AppendLine();

                // This is the user whose shift is reported. The closing user printed below comes
                // from the session.
                cashOutReport.AppendLine(string.Format("{0}: {1}", TranslationService.GetTranslation("Closing.Print.User.Report.User"), report.User.FullName));

                cashOutReport.AppendLine();

                // The signature block is added before PrintTextWithFooter appends a left-aligned
                // footer.
                AddClosedByUserAndTimeText(printer, cashOutReport);

                PrintTextWithFooter(printer, cashOutReport);

                printer.EndJob();
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Returns business date as formatted string.
        /// </summary>
        private static string GetBusinessDateString()
        {
            // Date part only, in the current culture's short date format.
            return Session.BusinessDay.ToShortDateString();
        }

        /// <summary>
        /// Formats one payment as 'Name:' with its amount right-aligned. With width 32, 'Cash' and
        /// '120.00' give 32 - 5 - 6 = 21 spaces.
        /// </summary>
        private static string GetPaymentLine(Payment payment, IPrinter printer)
        {
            var total = payment.Amount.ToString("N2");

            var whitespace = printer.Settings.PaperWidth - (payment.PaymentType.Name.Length + 1) - total.Length;

            return string.Format("{0}:{1}{2}", payment.PaymentType.Name, whitespace > 0 ? new string(' ', whitespace) : string.Empty, total);
        }

        /// <summary>
        /// Sends the buffer together with the footer. A left-aligned footer is appended to the
        /// buffered text, and a centered one is printed after it with wrapping. Any other alignment
        /// prints no footer.
        /// </summary>
        private static void PrintTextWithFooter(IPrinter printer, StringBuilder builder)
        {
            if (!string.IsNullOrEmpty(printer.Settings.Footer) && printer.Settings.FooterAlignment == PrintLineAlignment.Left)
            {
                builder.AppendLine(printer.Settings.Footer);
            }

            printer.Print(builder.ToString());

            if (!string.IsNullOrEmpty(printer.Settings.Footer) && printer.Settings.FooterAlignment == PrintLineAlignment.Center)
            {
                printer.PrintLine(printer.WrapText(printer.Settings.Footer), printer.Settings.FooterAlignment);
            }
        }

        /// <summary>
        /// Adds a signature area: the closed-by label, a blank line, an underscore line to sign on,
        /// the session user's name centered in parentheses, and then the current date and time.
        /// </summary>
        private static void AddClosedByUserAndTimeText(IPrinter printer, StringBuilder builder)
        {
            builder.AppendLine(string.Format("{0}:", TranslationService.GetTranslation("Closing.Print.User.Report.User.ClosedBy")));
            builder.AppendLine();
            builder.AppendLine(printer.Separator('_'));
            builder.AppendLine(printer.CenteredText(string.Format("( {0} )", Session.Get<User>().FullName)));
            builder.AppendLine();
            builder.AppendLine(GetDateAndTimeString());
            builder.AppendLine(printer.Separator('='));
        }

        private static string GetDateAndTimeString()
        {
            return String.Format("{0} {1}", DateTime.Now.ToShortDateString(), DateTime.Now.ToShortTimeString());
        }

        private static string GetOrderUserString()
        {
            return string.Format(TranslationService.GetTranslation("Order.Print.User"), Session.Get<User>().FullName);
        }

        #endregion


        /// <summary>
        /// Marks this handler as the one for EscPos printers.
        /// </summary>
        public PosPrinterType PrinterType
        {
            get { return PosPrinterType.EscPos; }
        }


        /// <summary>
        /// Needs no setup, because every call reads its values from the printer settings.
        /// </summary>
        public void Initialize()
        {
            // Nothing to do here.
        }
    }
}
