/*
 * Tests the e-mail reporting module against an SMTP listener on the loopback address at a random
 * port. xUnit builds a new instance per test, so the constructor points the e-mail account at this
 * instance's listener and resets the report settings each time. The sender is internal, so its
 * methods and properties are reached by reflection through Call. Sending does not finish within
 * the call, so the tests poll the listener's mail count. Dispose clears the server and recipient
 * in the shared configuration and stops the listener.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Email;
using Brinevex.Pos.Facade.Services;
using Brinevex.Tests.Storage;
using netDumbster.smtp;
using Xunit;
using Reporting = Brinevex.Pos.Email.Reporting.Config;

namespace Brinevex.Tests.Email
{
    [Collection(TillCollection.Name)]
    public class EmailReportTests : IDisposable
    {
        /// <summary>
        /// A random port avoids clashing with a port that is already in use.
        /// </summary>
        private readonly SimpleSmtpServer smtp = netDumbster.smtp.Configuration.Configure().WithAddress(IPAddress.Loopback).WithRandomPort().Build();

        /// <summary>
        /// The report sender of the e-mail reporting module (internal, as its scheduler and settings
        /// page create it).
        /// </summary>
        private readonly object sender = Activator.CreateInstance(typeof(EmailReportingModule).Assembly.GetType("TestMailSender"), true);

        public EmailReportTests()
        {
            // The expected amounts below are built with the invariant currency format.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            // The program's e-mail module with its account pointed at the listener on this machine.
            new EmailModule().Initialize();
            var account = Configuration<Pos.Email.Config>.Instance;
            (account.Server, account.Port, account.Sender) = ("127.0.0.1", smtp.Configuration.Port, "till@shop.test");

            var report = Configuration<Reporting>.Instance;
            // Two addresses separated by a semicolon. The assertions show that the first becomes
            // the To address and the second a Cc address.
            report.Recipient = "owner@shop.test;accountant@shop.test";
            report.Subject = "{report_type}: {sales_count} sales";
            report.Message = "Total {total}" + Environment.NewLine + "{payments}";
            (report.IsXReportEnabled, report.SendIfEmpty) = (false, false);
            // No reports are attached, so the mail holds only the subject and message.
            report.Reports.Clear();
        }

        /// <summary>
        /// Invokes a parameterless method by name. An exception thrown inside it arrives wrapped in
        /// TargetInvocationException, as the last test expects.
        /// </summary>
        private object Call(string member) => sender.GetType().GetMethod(member, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(sender, null);

        private static void Sell(Till till)
        {
            var cash = new PaymentType { Name = "Cash", MarkAsPaid = true };
            till.Documents.SavePaymentType(cash);
            var order = till.NewOrder();
            // Two teas at 12.5 make a total of 25, paid in cash.
            till.Add(order, till.Product("Tea", 12.5m, 10), 2);
            till.Pay(order, new Payment(cash, 25m));
        }

        [Fact]
        public void BusinessDayReportGoesOutInItsHoursWithItsPlaceholdersFilled()
        {
            using (var till = new Till())
            {
                Sell(till);
                var report = Configuration<Reporting>.Instance;

                // Outside the business hours the report is not due.
                (report.BusinessHoursStart, report.BusinessHoursEnd) = (DateTime.Now.AddHours(2), DateTime.Now.AddHours(3));
                Call("SendBusinessDayReport");
                // A fixed wait, so a mail sent in the background would have arrived before the
                // assertion that none came.
                Thread.Sleep(1500);
                Assert.Equal(0, smtp.ReceivedEmailCount);

                (report.BusinessHoursStart, report.BusinessHoursEnd) = (DateTime.Now.AddHours(-1), DateTime.Now.AddHours(1));
                Call("SendBusinessDayReport");
                // Polls for up to 10 seconds (100 × 100 ms) and stops as soon as a mail arrives.
                for (int wait = 0; wait < 100 && smtp.ReceivedEmailCount == 0; wait++)
                {
                    Thread.Sleep(100);
                }

                var mail = smtp.ReceivedEmail.Single();
                // The report type is a translation key, untranslated here.
                Assert.EndsWith(": 1 sales", mail.Subject);
                Assert.DoesNotContain("{", mail.Subject);
                Assert.Equal(new[] { "owner@shop.test" }, mail.ToAddresses.Select(x => x.ToString()));
                Assert.Equal(new[] { "accountant@shop.test" }, mail.CcAddresses.Select(x => x.ToString()));
                // The placeholders are replaced in order: the total, then one line per payment
                // type with its amount.
                Assert.Equal("Total " + 25m.ToString("c2") + Environment.NewLine + "Cash: " + 25m.ToString("c2"), mail.MessageParts[0].BodyData.Trim());
            }
        }

        /// <summary>
        /// With the X report option on and no fiscal printer that saves reports, the report goes
        /// out without the X report file.
        /// </summary>
        [Fact]
        public void XReportOptionWithoutAPrinterThatSavesReportsStillSendsTheReport()
        {
            using (var till = new Till())
            {
                BrinevexContainer.Register<IFiscalPrinterService>(null);
                Configuration<Reporting>.Instance.IsXReportEnabled = true;

                // This till has no sales, so the subject reports 0.
                Call("SendDailyEmail");
                for (int wait = 0; wait < 100 && smtp.ReceivedEmailCount == 0; wait++)
                {
                    Thread.Sleep(100);
                }

                Assert.EndsWith(": 0 sales", smtp.ReceivedEmail.Single().Subject);
            }
        }

        [Fact]
        public void UnsetSmtpServerIsReportedAsNotConfigured()
        {
            using (var till = new Till())
            {
                // The server is cleared after the constructor set it.
                Configuration<Pos.Email.Config>.Instance.Server = null;

                // The settings page's test button refuses, and a direct send fails with the reason.
                Assert.False((bool)sender.GetType().GetProperty("CanSend").GetValue(sender));
                var error = Assert.Throws<TargetInvocationException>(() => Call("SendDailyEmail")).InnerException;
                Assert.IsType<InvalidOperationException>(error);
                // The message is the translation key, untranslated here.
                Assert.Equal("Email.Error.NotConfigured", error.Message);
                Assert.Equal(0, smtp.ReceivedEmailCount);
            }
        }

        public void Dispose()
        {
            // The configuration instances outlive the test, so the server and recipient are
            // cleared before the listener stops.
            Configuration<Pos.Email.Config>.Instance.Server = null;
            Configuration<Reporting>.Instance.Recipient = null;
            smtp.Dispose();
        }
    }
}
