/*
 * Formats three kinds of plain-text ESC/POS output: order estimates, kitchen tickets and cash-out
 * reports. Each print method repeats its work NumberOfCopies times, opens a job with BeginJob,
 * optionally prints the bitmap and header, builds the body in a StringBuilder and hands it to
 * PrintTextWithFooter before EndJob. Centered headers and footers go straight to PrintLine, while
 * left-aligned ones are appended to the buffer, so the order of PrintLine and Print calls decides
 * where they land. Label-and-amount lines are right-aligned by inserting spaces up to PaperWidth;
 * when the text is already wider, no spaces are added and nothing is cut.
 */
using Brinevex.Common.Text;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Print.Handlers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Brinevex.Pos.Print.Handlers
{
    /// <summary>
    /// Builds plain-text tickets line by line for ESC/POS printers. Columns are aligned by padding
    /// to PaperWidth characters.
    /// </summary>
    public class EscPosServicePrinterHandler : IServicePrinterHandler
    {
        /// <summary>
        /// Fixed at EscPos for every instance of this handler.
        /// </summary>
        public PosPrinterType PrinterType
        {
            get
            {
                return PosPrinterType.EscPos;
            }
        }

        /// <summary>
        /// The session's business day rather than today's date, in the current culture's short date
        /// form; used only in the cash-out report heading.
        /// </summary>
        private static string GetBusinessDateString()
        {
            return Session.BusinessDay.ToShortDateString();
        }

        private static string GetPaymentLine(Payment payment, IPrinter printer)
        {
            var paymentTotalString = payment.Amount.ToString("N2");

            // The extra 1 counts the colon after the payment name. For example, width 32 with
            // "Cash" and "12.00" gives 22 spaces.
            var spaces = printer.Settings.PaperWidth - (payment.PaymentType.Name.Length + 1) - (paymentTotalString.Length);

            // When the name, colon and amount reach or pass the paper width, spaces is zero or
            // negative and the amount follows the colon directly.
            return string.Format("{0}:{1}{2}", payment.PaymentType.Name, spaces > 0 ? new string(' ', spaces) : string.Empty, paymentTotalString);
        }

        private static string GetDateAndTimeString()
        {
            return string.Format("{0} {1}", System.DateTime.Now.ToShortDateString(), System.DateTime.Now.ToShortTimeString());
        }

        /// <summary>
        /// Appends a signature block: the closed-by label, a blank line, an underscore separator to
        /// sign on, the name centered in parentheses, the local date and time, and a closing '='
        /// separator.
        /// </summary>
        private static void AddClosedByUserAndTimeText(IPrinter printer, StringBuilder builder)
        {
            builder.AppendLine(string.Format("{0}:", TranslationService.GetTranslation("Closing.Print.User.Report.User.ClosedBy")));
            builder.AppendLine();
            builder.AppendLine(printer.Separator('_'));
            // This is the session's current user, which can differ from report.User printed just
            // above this block.
            builder.AppendLine(printer.CenteredText(string.Format("( {0} )", Session.Get<User>().FullName)));
            builder.AppendLine();
            builder.AppendLine(GetDateAndTimeString());
            builder.AppendLine(printer.Separator('='));
        }

        /// <summary>
        /// A left-aligned footer is added to the text buffer, while a centered footer must be
        /// printed after the buffer through PrintLine, since only PrintLine applies alignment.
        /// </summary>
        private static void PrintTextWithFooter(IPrinter printer, StringBuilder builder)
        {
            if (printer.Settings.FooterAlignment == PrintLineAlignment.Left && !string.IsNullOrEmpty(printer.Settings.Footer))
            {
                builder.AppendLine(printer.WrapText(printer.Settings.Footer));
            }

            // The whole buffer, including any left-aligned header and footer, is sent in a single
            // Print call.
            printer.Print(builder.ToString());

            if (printer.Settings.FooterAlignment == PrintLineAlignment.Center && !string.IsNullOrEmpty(printer.Settings.Footer))
            {
                printer.PrintLine(printer.WrapText(printer.Settings.Footer), printer.Settings.FooterAlignment);
            }
        }

        /// <summary>
        /// Nothing to set up; the handler keeps no state between calls.
        /// </summary>
        public void Initialize()
        {

        }

        public void PrintEstimate(Order order, IPrinter printer)
        {
            // Each copy is a separate job with its own header and timestamp, so copies can differ
            // by the minute.
            for (int i = 0; i < printer.Settings.NumberOfCopies; i++)
            {
                // Every copy opens its own job, and the bitmap, header and body are all emitted
                // again for it.
                printer.BeginJob();

                var builder = new StringBuilder();

                if (printer.Settings.PrintBitmap)
                {
                    // The bitmap goes directly to the printer before anything is buffered, so it
                    // sits above the header and body.
                    printer.PrintBitmap();
                }

                if (!string.IsNullOrEmpty(printer.Settings.Header))
                {
                    // A centered header goes through PrintLine before the buffer is flushed, so it
                    // always prints above the body. A left-aligned header is buffered instead.
                    if (printer.Settings.HeaderAlignment == PrintLineAlignment.Center)
                    {
                        printer.PrintLine(printer.WrapText(printer.Settings.Header), printer.Settings.HeaderAlignment);
                    }
                    else
                    {
                        builder.AppendLine(printer.WrapText(printer.Settings.Header));
                    }
                }

                builder.AppendLine(string.Format(TranslationService.GetTranslation("Order.Print.User"), Session.Get<Core.Models.User>().FullName));
                // The label key depends on floor-plan mode, but both forms are filled with
                // order.OrderNumber.
                builder.AppendLine(string.Format(TranslationService.GetTranslation(ApplicationData.Instance.IsUsingFloorPlans ? "Order.Print.Table" : "Order.Print.Number"), order.OrderNumber));
                builder.AppendLine(string.Format(TranslationService.GetTranslation("Order.Print.Time"), string.Format("{0} {1}", DateTime.Now.ToShortDateString(), DateTime.Now.ToShortTimeString())));
                builder.AppendLine(printer.Separator('-'));

                // Sums the line totals before the order discount, so the discount is shown as the
                // gap between them and order.Total.
                decimal total = 0;

                foreach (var item in order.GetSummary(false))
                {
                    // The product name takes its own wrapped line, and the quantity, price and
                    // line total follow on the next line.
                    builder.AppendLine(Helpers.PrintHelper.Wrap(printer, item.Product.Name));

                    var decimalValue = item.Quantity;
                    // The quantity format drops trailing zeros, so 2.50 prints as "2.5" and 3
                    // prints as "3".
                    var quantityString = decimalValue.ToString("0.########");
                    decimalValue = item.Total;
                    var totalString = decimalValue.ToString("N2");

                    // For example, quantity 2.5 at price 4.00 gives "2.5 x 4.00".
                    var str = string.Format("{0} x {1}", quantityString, item.Price.ToString("N2"));

                    if (item.Discount.IsSet())
                    {
                        // A fixed item discount shows its amount, a percentage shows up to two
                        // decimals with a percent sign; for example "2 x 5.00 (-10%)".
                        str = str + " (-" + (item.Discount.DiscountType == DiscountType.Fixed ? item.Discount.Value.ToString("N2") : item.Discount.Value.ToString("0.##") + "%") + ")";
                    }

                    builder.AppendLine(Helpers.PrintHelper.AddSpaces(printer, str, totalString));

                    total += item.Total;
                }

                var decimalTotal = order.Total;

                if (order.Discount.IsSet())
                {
                    // This dash line is built from PaperWidth directly rather than through
                    // printer.Separator.
                    builder.AppendLine(new string('-', printer.Settings.PaperWidth));

                    // For example, line totals of 20.00 against an order total of 18.00 print as
                    // -2.00.
                    var discount = total - decimalTotal;

                    var discountString = "-" + discount.ToString("N2");

                    var discountPrint = TranslationService.GetTranslation("Order.Print.Estimate.Discount");

                    if(!order.Discount.IsFixedDiscount)
                    {
                        // Percentage order discounts show up to ten decimal places, for example
                        // "(12.5%)".
                        discountPrint = discountPrint + " (" + order.Discount.Value.ToString("0.##########") + "%)";
                    }
                    
                    discountPrint = discountPrint + ":";

                    // For example, width 32 with "Discount:" (9 characters) and "-2.00" (5
                    // characters) gives 18 spaces.
                    var discountSpaces = printer.Settings.PaperWidth - discountString.Length - discountPrint.Length;

                    builder.AppendLine(string.Format("{0}{1}{2}", discountPrint, discountSpaces > 0 ? new string(' ', discountSpaces) : string.Empty, discountString));
                }

                builder.AppendLine(new string('=', printer.Settings.PaperWidth));

                var totalValue = decimalTotal.ToString("N2");
                var totalStringLabel = TranslationService.GetTranslation("Order.Print.Estimate.Total");
                // No colon is added here, unlike payment lines; width 32 with "Total" and "18.00"
                // gives 22 spaces.
                int numSpaces = printer.Settings.PaperWidth - totalStringLabel.Length - totalValue.Length;
                builder.AppendLine(string.Format("{0}{1}{2}", totalStringLabel, numSpaces > 0 ? new string(' ', numSpaces) : string.Empty, totalValue));
                builder.AppendLine(printer.Separator('='));

                // The footer is placed after the closing separator, buffered or printed separately
                // depending on its alignment.
                PrintTextWithFooter(printer, builder);

                // Closes this copy's job before the next copy begins.
                printer.EndJob();
            }
        }

        public void PrintKitchenTicket(IEnumerable<OrderItem> items, IPrinter printer)
        {
            for (int i = 0; i < printer.Settings.NumberOfCopies; i++)
            {
                printer.BeginJob();
                // EndJob runs in the finally block, so the job opened for this copy is closed even
                // when building the ticket throws, for example on an empty item list.
                try
                {

                var builder = new StringBuilder();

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
                        builder.AppendLine(printer.WrapText(printer.Settings.Header));
                    }
                }

                builder.AppendLine(string.Format(TranslationService.GetTranslation("Order.Print.User"), Session.Get<Core.Models.User>().FullName));
                // Round and number are taken from the first item, so the items are expected to
                // share them. An empty sequence throws here.
                builder.AppendLine(string.Format(TranslationService.GetTranslation(ApplicationData.Instance.IsUsingFloorPlans ? "Order.Print.Kitchen.TableAndRound" : "Order.Print.Kitchen.NumberAndRound"), items.First().OrderNumber, items.First().RoundNumber));
                builder.AppendLine(string.Format(TranslationService.GetTranslation("Order.Print.Time"), string.Format("{0} {1}", DateTime.Now.ToShortDateString(), DateTime.Now.ToShortTimeString())));
                builder.AppendLine(new string('-', printer.Settings.PaperWidth));

                foreach (var item in items)
                {
                    // Kitchen lines put the quantity first and carry no prices, for example "1.5 x
                    // Soup" with up to five decimals.
                    builder.AppendLine(printer.WrapText(string.Format("{0} x {1}", item.Quantity.ToString("0.#####"), item.Product.Name)));

                    if (!string.IsNullOrEmpty(item.Comment))
                    {
                        // The comment text holds several notes separated by '|', and empty parts
                        // are skipped.
                        foreach (var comment in item.Comment.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            // Each note gets its own wrapped line, indented with an arrow under
                            // its item.
                            builder.AppendLine(printer.WrapText(string.Format(" -> {0}", comment)));
                        }
                    }
                }

                PrintTextWithFooter(printer, builder);
                }
                finally
                {
                    printer.EndJob();
                }
            }
        }

        public void PrintCashOutReport(ShiftReport report, CashRegister cashRegister, IPrinter printer)
        {
            for (int i = 0; i < printer.Settings.NumberOfCopies; i++)
            {
                printer.BeginJob();

                if (printer.Settings.PrintBitmap)
                {
                    printer.PrintBitmap();
                }

                var builder = new StringBuilder();

                if (!string.IsNullOrEmpty(printer.Settings.Header))
                {
                    if (printer.Settings.HeaderAlignment == PrintLineAlignment.Center)
                    {
                        printer.PrintLine(printer.WrapText(printer.Settings.Header), printer.Settings.HeaderAlignment);
                    }
                    else
                    {
                        // Unlike the other handlers, this one does not wrap the left-aligned
                        // header.
                        builder.AppendLine(printer.Settings.Header);
                    }
                }

                // Register name and business date, for example "Register 1" followed by the date,
                // reused below to size the underline.
                var cashRegisterDateString = string.Format("{0}, {1}", cashRegister.Name, GetBusinessDateString());

                // Report header
                builder.AppendLine(printer.CenteredText(TranslationService.GetTranslation("Closing.Print.User.Report.Header")));
                builder.AppendLine();
                builder.AppendLine(printer.CenteredText(cashRegisterDateString));
                // The underline matches the length of the register and date text rather than the
                // paper width.
                builder.AppendLine(printer.CenteredText(new string('=', cashRegisterDateString.Length)));

                // Holds the space count for the total line, not a paper width.
                var paperWidth = 0;

                foreach (Payment p in report.Payments)
                {
                    // One right-aligned line per payment, in the order the report lists them.
                    builder.AppendLine(GetPaymentLine(p, printer));
                }

                builder.AppendLine(printer.Separator('='));

                var decimalValue = report.Total;

                var totalString = TranslationService.GetTranslation("Closing.Print.User.Report.Total");
                // The extra 1 counts the colon that follows the label.
                paperWidth = printer.Settings.PaperWidth - (totalString.Length + 1) - (decimalValue.ToString("N2")).Length;
                // For example, width 32 with "Total" and "150.00" gives 32 - 6 - 6 = 20 spaces.
                builder.AppendLine(string.Format("{0}:{1}{2}", totalString, paperWidth > 0 ? new string(' ', paperWidth) : string.Empty, decimalValue.ToString("N2")));

                builder.AppendLine(printer.Separator('='));
                builder.AppendLine();
                // The report's own user, shown separately from the session user in the closed-by
                // block that follows.
                builder.AppendLine(string.Format("{0}: {1}", TranslationService.GetTranslation("Closing.Print.User.Report.User"), report.User.FullName));
                builder.AppendLine();

                // The signature block comes after the totals and user line, before the footer.
                AddClosedByUserAndTimeText(printer, builder);

                PrintTextWithFooter(printer, builder);

                // Ends this copy's job; the next iteration starts a fresh one.
                printer.EndJob();
            }
        }
    }
}
