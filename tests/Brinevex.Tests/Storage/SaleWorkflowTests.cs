/*
 * Drives whole till workflows through the Till helper on a fresh database in each test, then
 * checks what is stored. It covers paid sales with their lines, payments and taxes, quantity
 * changes and voids, reopened and transferred orders, refunds, and customers and tax overrides set
 * on the payment page. It also covers authorization by security key and estimates. Steps that
 * would show a page or print are replaced with Till.Chain and Till.Replace, and the page view
 * models are driven in the order a user would use them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common;
using Brinevex.Pos.Common.Services;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Pos.Facade.Services;
using Brinevex.Pos.ViewModels;
using Brinevex.Workflow;
using Xunit;

namespace Brinevex.Tests.Storage
{
    /// <summary>
    /// xUnit runs the classes of one collection one after another, never in parallel. This class
    /// and BusinessDayWorkflowTests both set static state such as Till.Keyboard, Session and
    /// ApplicationData.Instance, so they share TillCollection.
    /// </summary>
    [Collection(TillCollection.Name)]
    public class SaleWorkflowTests
    {
        [Fact]
        public void SaleWithAChangedQuantityPaidByCardIsStoredWithItsItemPaymentAndTax()
        {
            using (var till = new Till())
            {
                var cola = till.Product("Cola", 2.4m, 20);
                var card = new PaymentType { Name = "Card", MarkAsPaid = true };
                till.Documents.SavePaymentType(card);
                var order = till.NewOrder();

                var item = till.Add(order, cola, 1);
                // The quantity step reads its new value from the static Till.Keyboard.Entry. It is
                // set just before Run, and it keeps that value for later steps until it is set
                // again.
                Till.Keyboard.Entry = 3;
                till.Run("Brinevex.Pos.Order.Item.Quantity", ("Order", order), ("Item", item), ("SELECTED_ITEM", item));
                till.SaveOrder(order);

                // The saved order must already hold 3 before payment, so the quantity change
                // reaches storage and not only the line in memory.
                Assert.Equal(3m, till.Orders.GetOrder(order.OrderNumber, till.User.Id).Single().Quantity);

                // The card pays exactly 3 × 2.4 = 7.2. The stored document must keep the order's
                // number, the line at 2.4 with its 20 % tax, and the Paid status.
                var document = till.Pay(order, new Payment(card, 7.2m));

                var line = document.Items.Single();
                Assert.Equal((cola.Id, 3m, 2.4m), (line.Product.Id, line.Quantity, line.Price));
                Assert.Equal(20m, line.Taxes.Single().Rate);
                Assert.Equal(7.2m, document.Total);
                Assert.Equal(PaidStatus.Paid, document.PaidStatus);
                Assert.Equal(order.OrderNumber, document.OrderNumber);
                Assert.Equal(("Card", 7.2m), (document.Payments.Single().PaymentType.Name, document.Payments.Single().Amount));
                var tax = till.Documents.GetDocumentTaxes(document.Id).Single();
                // The tax comes out of the tax-inclusive total: 7.2 − 7.2 / 1.2 = 1.2. Once the
                // order is paid, it drops out of the open order totals.
                Assert.Equal((20m, 1.2m), (tax.Tax.Rate, tax.Value));
                Assert.Empty(till.Orders.GetOrderTotals());
            }
        }

        [Fact]
        public void QuantityChangeAndVoidOfSavedLinesAreStoredWhenTheItemStepGoesOnLater()
        {
            using (var till = new Till())
            {
                // DispatchedStep is put first in the item workflow, so adding a line is held at
                // that step until DispatchedStep.RunPending lets it go on. RunPending is called
                // after each action that can leave such work waiting.
                Till.Chain("Brinevex.Pos.Order.Item", typeof(DispatchedStep).FullName, "AddItemPreprocessingTask", "PromotionsTask", "AddItem");
                var cola = till.Product("Cola", 2.4m, 20);
                var water = till.Product("Water", 1m, 10);
                var order = till.NewOrder();
                till.Add(order, cola, 1);
                DispatchedStep.RunPending();
                till.Add(order, water, 1);
                DispatchedStep.RunPending();
                till.SaveOrder(order);

                var line = order.Single(x => x.Product.Name == "Cola");
                Till.Keyboard.Entry = 3;
                till.Run("Brinevex.Pos.Order.Item.Quantity", ("Order", order), ("Item", line), ("SELECTED_ITEM", line));
                DispatchedStep.RunPending();
                // No workflow may still be running once the held work has gone on. The stored
                // order must later show the quantity of 3.
                Assert.Null(till.Executor.Current);

                Assert.True(till.Authorize("Void", "admin").Single().IsAuthorized);
                // After Authorize with "admin" approves the Void action, the void is given a clone
                // of the Water line, not the line itself.
                till.Run("Brinevex.Pos.Void", ("Order", order), ("Items", new List<OrderItem> { (OrderItem)order.Single(x => x.Product.Name == "Water").Clone() }));
                DispatchedStep.RunPending();
                Assert.Null(till.Executor.Current);
                till.SaveOrder(order);

                var stored = till.Orders.GetOrder(order.OrderNumber, till.User.Id).Single();
                Assert.Equal(("Cola", 3m), (stored.Product.Name, stored.Quantity));
                // One PosVoid row records Water, with the till user's full name as the voider. The
                // stored order keeps only Cola, at 3.
                Assert.Equal(new object[] { "Water", till.User.FullName }, till.Query("SELECT ProductName, VoidedByName FROM PosVoid").Single());
            }
        }

        [Fact]
        public void SavedOrderIsListedInOpenOrdersAndReopenedWithItsLines()
        {
            using (var till = new Till())
            {
                var order = till.NewOrder();
                till.Add(order, till.Product("Cola", 2.4m, 20), 2);
                till.SaveOrder(order);
                // Starting another order moves the till off the saved one, so the order checked
                // below comes from the open-orders list and the load chain.
                till.NewOrder();

                // What the open orders page lists, and the order its choice reloads.
                var listed = OrderFacade.Instance.GetOrdersTotals(till.User.Id).Single();
                var reopened = till.Run(Till.Chain("Storage.Order.Load", "LoadOrder"), ("OrderNumber", listed.OrderNumber)).GetVariable<Order>("Order");

                // The listed total is 2 × 2.4 = 4.8. The reloaded order has the same Id, its Cola
                // line at 2 and the till user.
                Assert.Equal((order.OrderNumber, 4.8m), (listed.OrderNumber, listed.Total));
                Assert.Equal((order.Id, "Cola", 2m, till.User.FirstName), (reopened.Id, reopened.Single().Product.Name, reopened.Single().Quantity, reopened.User.FirstName));
            }
        }

        [Fact]
        public void OrderWhoseSaveFailedIsStoredWithItsLinesWhenSavedAgain()
        {
            using (var till = new Till())
            {
                var order = till.NewOrder();
                till.Add(order, till.Product("Cola", 2.4m, 20), 1);
                var water = till.Product("Water", 1m, 10);
                till.Add(order, water, 1);
                // Water is deleted after it is already on the order, so the first Save throws on
                // that line.
                till.Products.Delete(water);

                Assert.ThrowsAny<Exception>(() => till.Orders.Save(order));
                // The same order object is saved again without the Water line, and this time only
                // Cola must be stored.
                order.Remove(order.Single(x => x.Product.Name == "Water"));
                till.Orders.Save(order);

                Assert.Equal(new[] { "Cola" }, till.Orders.GetOrder(order.OrderNumber, till.User.Id).Select(x => x.Product.Name));
            }
        }

        [Fact]
        public void TransferOfTheSecondRoundToAnotherTableMovesItsTwoLinesAndLeavesTheFirst()
        {
            using (var till = new Till())
            {
                var order = till.NewOrder();
                till.Add(order, till.Product("Cola", 2.4m, 20), 1);
                till.SaveOrder(order);
                // Reloading the saved order makes Cola its first round, so the Water and Beer
                // lines added next form round 2.
                order = till.Run(Till.Chain("Storage.Order.Load", "LoadOrder"), ("OrderNumber", order.OrderNumber)).GetVariable<Order>("Order");
                till.Add(order, till.Product("Water", 1m, 10), 1);
                till.Add(order, till.Product("Beer", 3m, 20), 1);

                till.Run("Brinevex.Pos.Order.Transfer", ("Order", order));
                var transfer = TransferViewModel.Current;
                transfer.OrderNumber = "Table 5";
                // The transfer page gets Table 5 as its target, lists the rounds and moves round 2
                // only. Cola stays on the first order, and Beer and Water move to Table 5.
                transfer.Rounds.Execute(null);
                transfer.TransferRounds(new[] { 2 });

                Assert.Null(till.Executor.Current);
                Assert.Equal(new[] { "Cola" }, till.Orders.GetOrder(order.OrderNumber, till.User.Id).Select(x => x.Product.Name));
                Assert.Equal(new[] { "Beer", "Water" }, till.Orders.GetOrder("Table 5", till.User.Id).Select(x => x.Product.Name).OrderBy(x => x));
            }
        }

        [Fact]
        public void QuickPaymentByCardFromTheMainScreenPaysTheWholeOrderWithoutThePaymentScreen()
        {
            using (var till = new Till())
            {
                var cola = till.Product("Cola", 2.4m, 20);
                var card = new PaymentType { Name = "Card", MarkAsPaid = true };
                till.Documents.SavePaymentType(card);
                var order = till.NewOrder();
                till.Add(order, cola, 2);
                // Display, validation and fiscal printing in the payment workflow are each
                // replaced by a step that takes its first transition, so the payment runs without
                // a page or a printer.
                till.Replace("Brinevex.Pos.Payment", ("Payments.DisplayTotal", typeof(FirstTransitionStep)), ("Payments.ValidatePaymentsTask", typeof(FirstTransitionStep)), ("Payments.PrintFiscalReceipt", typeof(FirstTransitionStep)));
                var views = new List<string>();
                Action<ViewRequestPayload> shown = x => views.Add(x.Uri);
                // Records the Uri of every requested view, to show that the payment page is never
                // asked for. The handler is removed right after the step, because
                // EventAggregator.Instance outlives this test.
                EventAggregator.Instance.GetEvent<ViewRequestEvent>().Subscribe(shown);

                // The main screen's Payment step with what MainViewModel.OnPayment sets for a card.
                var main = WorkflowManager.GetInstance("Brinevex.Pos");
                main.SetVariable("Order", order);
                main.SetVariable("PAYMENTS", new List<Payment> { new Payment(card, order.TotalToPay) });
                main.SetVariable("QuickPayment", true);
                // Only the main workflow's Payment task is run, with a quick payment for
                // order.TotalToPay, and it must finish the sale by itself.
                main.Tasks.Single(x => x.Name == "Payment").Execute();
                EventAggregator.Instance.GetEvent<ViewRequestEvent>().Unsubscribe(shown);

                Assert.Null(till.Executor.Current);
                Assert.DoesNotContain(views, x => x.EndsWith("Payment/Default.xaml"));
                var document = till.Documents.GetDocument(till.Query("SELECT Id FROM Document").Single()[0]);
                // The single stored document totals 2 × 2.4 = 4.8 and is paid by card, and the
                // order is gone from the open order totals.
                Assert.Equal((4.8m, PaidStatus.Paid), (document.Total, document.PaidStatus));
                Assert.Equal(("Card", 4.8m), (document.Payments.Single().PaymentType.Name, document.Payments.Single().Amount));
                Assert.Empty(till.Orders.GetOrderTotals());
            }
        }

        [Fact]
        public void VoidedItemIsStoredWithTheChosenReasonAndLeavesTheOrder()
        {
            using (var till = new Till())
            {
                var cola = till.Product("Cola", 2.4m, 20);
                var water = till.Product("Water", 1m, 10);
                var order = till.NewOrder();
                till.Add(order, cola, 2);
                till.Add(order, water, 1);
                till.SaveOrder(order);
                BrinevexContainer.Resolve<IVoidService>().Save(new List<VoidReason> { new VoidReason { Name = "Spilled", Rank = 1, DateCreated = DateTime.Now } }, new List<VoidReason>());
                Assert.True(till.Authorize("Void", "admin").Single().IsAuthorized);
                // With RequireVoidReason on, the void stops at the reason page. The flag is
                // global, so the finally block turns it off again even if a step throws.
                ApplicationData.Instance.RequireVoidReason = true;

                try
                {
                    till.Run("Brinevex.Pos.Void", ("Order", order), ("Items", new List<OrderItem> { (OrderItem)order[0].Clone() }));
                    // The reason page is built on the Items held by the running void workflow.
                    // Choosing its only reason lets the workflow finish.
                    var view = new VoidViewModel(till.Executor.Current.GetVariable<List<OrderItem>>("Items"));
                    view.SelectedVoidReason = view.VoidReasons.Single();
                    view.SelectVoidReason.Execute(null);
                }
                finally
                {
                    ApplicationData.Instance.RequireVoidReason = false;
                }

                Assert.Null(till.Executor.Current);
                var voided = order.Single(x => x.IsCanceled);
                // The voided line stays on the order as a cancelled line with quantity −2 and the
                // chosen reason.
                Assert.Equal((-2m, "Spilled"), (voided.Quantity, voided.VoidReason));

                till.SaveOrder(order);

                var row = till.Query("SELECT OrderNumber, ProductName, Quantity, Total, Reason, VoidedByName, IsConfirmed FROM PosVoid").Single();
                // The PosVoid row keeps the positive quantity 2, the total 2 × 2.4 = 4.8, the
                // reason, the voider and IsConfirmed. The stored order keeps Water alone.
                Assert.Equal(new object[] { order.OrderNumber, "Cola", 2m, 4.8m, "Spilled", till.User.FullName, true }, row);
                Assert.Equal("Water", till.Orders.GetOrder(order.OrderNumber, till.User.Id).Single().Product.Name);
            }
        }

        [Fact]
        public void VoidedLinePaidWithoutSavingIsNettedOffTheDocument()
        {
            using (var till = new Till())
            {
                var cola = till.Product("Cola", 2.4m, 20);
                var water = till.Product("Water", 1m, 10);
                var card = new PaymentType { Name = "Card" };
                till.Documents.SavePaymentType(card);
                var order = till.NewOrder();
                till.Add(order, cola, 2);
                till.Add(order, water, 1);
                till.SaveOrder(order);
                // This void runs with the till user set as AUTH_USER in the session, and the order
                // is paid right after it with no save in between.
                Session.Set("AUTH_USER", till.User);

                till.Run("Brinevex.Pos.Void", ("Order", order), ("Items", new List<OrderItem> { (OrderItem)order[0].Clone() }));
                var document = till.Pay(order, new Payment(card, 1m));

                // The Cola line of 2 × 2.4 = 4.8 is left off the document, which holds only Water,
                // at 1 × 1 = 1.
                Assert.Equal(("Water", 1m), (document.Items.Single().Product.Name, document.Total));
            }
        }

        [Fact]
        public void RefundOfAnUnpaidSaleIsARefundDocumentOfTheSaleNumberAndMarksBothPaid()
        {
            using (var till = new Till())
            {
                var cola = till.Product("Cola", 2.4m, 20);
                // MarkAsPaid is off, so the sale is stored unpaid, and the refund below must mark
                // it Paid.
                var transfer = new PaymentType { Name = "Transfer", MarkAsPaid = false };
                till.Documents.SavePaymentType(transfer);
                var order = till.NewOrder();
                till.Add(order, cola, 3);
                var sale = till.Pay(order, new Payment(transfer, 7.2m));

                // The receipt's items and payments as the refund screen hands them on, copying the
                // sale's payment types.
                var refund = new Order { User = till.User };
                sale.Items.ForEach(x => refund.Add(new OrderItem { Product = cola, Quantity = x.Quantity, Price = x.Price, Taxes = x.Taxes }));
                // Each copied payment has its Id cleared and its type set to the saved Transfer
                // instance.
                var payments = sale.Payments.Select(x => { var copy = (Payment)x.Clone(); copy.Id = null; copy.PaymentType = transfer; return copy; }).ToList();
                // Only the refund document step and the refund payments task run. MarkDocumentPaid
                // is on, and the sale's number and id are given as the reference.
                var context = till.Run(Till.Chain("Storage.Refund", typeof(RefundDocumentStep).FullName, "Documents.RefundPaymentsTask"),
                    ("Order", refund), ("PAYMENTS", payments), ("MarkDocumentPaid", true), ("ReferenceDocumentNumber", sale.Number), ("ReferenceDocumentId", sale.Id));

                Assert.False(context.IsCanceled);
                var stored = till.Documents.GetDocuments(new DocumentSearchParameters { ReferenceDocumentNumber = sale.Number }).Single();
                // The refund is found through the sale's number as its reference. It must be a REF
                // document that takes stock in, with a number of its own and one line of 3
                // totalling 7.2. The refund and the sale both end up Paid, and the user's shift
                // total comes to 0.
                Assert.Equal(("REF", StockDirection.In), (stored.DocumentType.Code, stored.DocumentType.StockDirection));
                Assert.NotEqual(sale.Number, stored.Number);
                Assert.Equal((3m, 7.2m), (stored.Items.Single().Quantity, stored.Total));
                Assert.Equal(PaidStatus.Paid, stored.PaidStatus);
                Assert.Equal(PaidStatus.Paid, till.Documents.GetDocument(sale.Id).PaidStatus);
                Assert.Equal(7.2m, till.Documents.GetDocument(stored.Id).Payments.Single().Amount);
                Assert.Equal(0m, till.Documents.GetShiftReport(till.User.Id).Total);
            }
        }

        [Fact]
        public void CustomerAddedOnThePaymentScreenIsOnTheStoredDocument()
        {
            using (var till = new Till())
            {
                var order = till.NewOrder();
                till.Add(order, till.Product("Cola", 2.4m, 20), 1);
                till.Replace("Brinevex.Pos.Payment", ("Payments.DisplayTotal", typeof(FirstTransitionStep)), ("Payments.ValidatePaymentsTask", typeof(FirstTransitionStep)), ("Payments.PrintFiscalReceipt", typeof(FirstTransitionStep)));
                till.Run("Brinevex.Pos.Payment", ("Order", order));
                var payment = PaymentViewModel.Current;

                // The payment page's "New customer", the add page's save, then the payment page again.
                payment.OnContinue("NewCustomer");
                new AddCustomerViewModel { Name = "Ann" }.OnSave();
                payment.Refresh();

                Assert.Contains(payment.Customers, x => x.Name == "Ann");
                // Pays with the first payment type listed. The stored document must then carry Ann
                // as its customer.
                payment.AddPayment(payment.PaymentTypes.First());
                payment.Pay();
                Assert.Null(till.Executor.Current);
                Assert.Equal("Ann", till.Documents.GetDocument(till.Query("SELECT Id FROM Document").Single()[0]).Customer.Name);
            }
        }

        [Fact]
        public void CashierWithoutTheRefundOrDiscountKeyIsAskedForAuthorizationAndTheVoidRecordsWhoVoided()
        {
            using (var till = new Till())
            {
                // The SecurityService is registered, and the discount and refund keys are set to
                // level 5, above the cashier's access level of 1. The cashier then becomes the
                // session user.
                BrinevexContainer.RegisterType<ISecurityService, SecurityService>();
                UserFacade.Instance.SetSecurityLevel(new SecurityKey(Constants.SECURITY_KEY_DISCOUNT, 5));
                UserFacade.Instance.SetSecurityLevel(new SecurityKey(Constants.SECURITY_KEY_REFUND, 5));
                var cashier = new User { FirstName = "Cashier", Password = "1111", AccessLevel = 1, IsEnabled = true };
                BrinevexContainer.Resolve<IUserService>().Save(cashier);
                Session.Set(cashier);
                var order = till.NewOrder();
                till.Add(order, till.Product("Cola", 2.4m, 20), 1);
                till.Add(order, till.Product("Water", 1m, 10), 1);
                till.SaveOrder(order);

                till.Run("Brinevex.Pos.Void", ("Order", order), ("Items", new List<OrderItem> { (OrderItem)order[0].Clone() }));
                till.SaveOrder(order);
                // The cashier's void is stored with the cashier as the voider.
                Assert.Equal(new object[] { "Cola", cashier.FullName }, till.Query("SELECT ProductName, VoidedByName FROM PosVoid").Single());

                // The main menu's Refund asks for the Refund key's authorization (closed unanswered).
                using (var main = new MainViewModel())
                {
                    main.Refund.Execute(null);
                }
                // Refund from the main menu stops at authorization, with the Refund key in the
                // workflow's security key variable. That task is then cancelled.
                Assert.Equal(Constants.SECURITY_KEY_REFUND, till.Executor.Current.GetVariable<string>(Constants.SECURITY_KEY_VARIABLE_KEY));
                till.Executor.CurrentTask.ChooseTransition(TransitionType.Cancel);

                till.Replace("Brinevex.Pos.Payment", ("Payments.DisplayTotal", typeof(FirstTransitionStep)));
                till.Run("Brinevex.Pos.Payment", ("Order", order));
                var views = new List<string>();
                Action<ViewRequestPayload> shown = x => views.Add(x.Uri);
                EventAggregator.Instance.GetEvent<ViewRequestEvent>().Subscribe(shown);
                PaymentViewModel.Current.Discount.Execute(null);
                // Discount on the payment page starts the authentication workflow. The admin
                // password and the default transition let it go on to the discount view.
                Assert.Equal(Constants.AUTHENTICATION_WORKFLOW_KEY, till.Executor.Current.Name);
                till.Executor.Current.SetVariable("Password", "admin");
                till.Executor.CurrentTask.ChooseTransition(null as string);
                EventAggregator.Instance.GetEvent<ViewRequestEvent>().Unsubscribe(shown);

                Assert.EndsWith("Payment/DiscountView.xaml", views.Last());
                // Authorizing a single action leaves the cashier as the session user.
                Assert.Same(cashier, Session.Get<User>());
            }
        }

        [Fact]
        public void NoCustomerAfterADiscountedOneKeepsTheEnteredPriceAndLeavesNoCustomerDiscount()
        {
            using (var till = new Till())
            {
                var order = till.NewOrder();
                var cola = till.Product("Cola", 2.4m, 20);
                till.Add(order, cola, 1);
                till.SaveOrder(order);
                // An open-price product priced at the till, as the item workflow asks for one.
                var service = till.Product("Service", 0m, 10);
                // ChangePriceTask is put first in the item workflow. The 5 from the keyboard entry
                // becomes the price of Service, whose stored price is 0.
                Till.Chain("Brinevex.Pos.Order.Item", "ChangePriceTask", "AddItemPreprocessingTask", "PromotionsTask", "AddItem");
                Till.Keyboard.Entry = 5m;
                till.Add(order, service, 1);
                var customer = new Customer { Name = "Acme" };
                customer.Discounts = new[] { cola, service }.Select(x => new CustomerDiscount { DiscountType = DiscountTarget.Product, Item = x, Value = 10m }).ToList();
                BrinevexContainer.Resolve<ICustomerService>().Save(customer);
                till.Replace("Brinevex.Pos.Payment", ("Payments.DisplayTotal", typeof(FirstTransitionStep)));
                till.Run("Brinevex.Pos.Payment", ("Order", order));

                // The payment page's "Select" with the discounted customer, then with no customer,
                // on the order the page pays.
                var paying = PaymentViewModel.Current.Order;
                PaymentViewModel.Current.SelectCustomer(customer);
                // A discount of 10 % on both lines gives (2.4 + 5) × 0.9 = 6.66.
                Assert.Equal(6.66m, paying.Total);
                PaymentViewModel.Current.SelectCustomer(null);

                // With no customer, the page stays on Payment and Service keeps the entered 5 and
                // its 10 % tax. No line keeps a customer discount, and the total is back to 2.4 +
                // 5 = 7.4.
                Assert.Equal("Payment", till.Executor.CurrentTask.Name);
                Assert.Equal((5m, 10m), (paying.Last().Price, paying.Last().Taxes.Single().Rate));
                Assert.All(paying, x => Assert.Equal((DiscountAppliedType.None, 0m), (x.DiscountAppliedType, x.Discount.Value)));
                Assert.Equal(7.4m, paying.Total);
            }
        }

        [Fact]
        public void TaxOverrideOnAnUnsavedSaleIsSavedAndACustomerBringsBackBothTaxes()
        {
            using (var till = new Till())
            {
                var order = till.NewOrder();
                // Cola carries two taxes, 20 % and 5 %, inside a price of 2.5.
                till.Add(order, till.Product("Cola", 2.5m, 20, 5), 1);
                var customer = new Customer { Name = "Acme" };
                BrinevexContainer.Resolve<ICustomerService>().Save(customer);
                till.Replace("Brinevex.Pos.Payment", ("Payments.DisplayTotal", typeof(FirstTransitionStep)));
                till.Run("Brinevex.Pos.Payment", ("Order", order));
                var paying = PaymentViewModel.Current.Order;

                // The payment page's Tax override; its page, on the order it takes as the view does,
                // unticks the 5 % tax of the line and saves.
                PaymentViewModel.Current.TaxOverride.Execute(null);
                var page = new TaxOverrideViewModel { Order = till.Executor.Current.GetVariable<PaymentViewModel>(Constants.VIEW_MODEL_VARIABLE_KEY).Order };
                page.SelectedItem = page.Items.Single();
                var levy = page.Taxes.Single(x => x.Tax.Rate == 5m);
                levy.IsSelected = false;
                page.SelectTax.Execute(levy);
                page.Save();
                Assert.Equal("Payment", till.Executor.CurrentTask.Name);
                // Dropping the 5 % tax takes both taxes out of the price and then adds back 20 %
                // alone: 2.5 / 1.25 = 2, and 2 × 1.2 = 2.4. The line is marked as a tax override.
                Assert.Equal((2.4m, 20m, true), (paying.Single().Price, paying.Single().Taxes.Single().Rate, paying.Single().IsTaxOverride));

                PaymentViewModel.Current.SelectCustomer(customer);

                // Rounded to cents as the receipt printer module's decimal handler rounds prices.
                Assert.Equal((2.5m, false), (Math.Round(paying.Single().Price, 2), paying.Single().IsTaxOverride));
                // Selecting a customer puts the line back at 2.5 with both taxes, in their order,
                // and clears the override flag.
                Assert.Equal(new[] { 20m, 5m }, paying.Single().Taxes.Select(x => x.Rate));
            }
        }

        [Fact]
        public void ProductPricedBeforeTaxSellsFromTheStartsListWithItsTaxAndResetAllOfItsOverrideKeepsIt()
        {
            using (var till = new Till())
            {
                till.Product("Net", 10m, 20);
                var gross = till.Product("Gross", 12m, 20);
                // Gross is switched to a tax-inclusive price and saved again. LoadProducts reloads
                // the facade's list so that the change is there when the lines are added, Gross
                // before Net by name.
                gross.IsTaxInclusivePrice = true;
                till.Products.Save(gross);
                ProductFacade.Instance.LoadProducts();
                var order = till.NewOrder();
                ProductFacade.Instance.ProductList.OrderBy(x => x.Name).ToList().ForEach(x => till.Add(order, x, 1));
                till.Replace("Brinevex.Pos.Payment", ("Payments.DisplayTotal", typeof(FirstTransitionStep)), ("Payments.ValidatePaymentsTask", typeof(FirstTransitionStep)), ("Payments.PrintFiscalReceipt", typeof(FirstTransitionStep)));
                till.Run("Brinevex.Pos.Payment", ("Order", order));

                // The payment page's Tax override clears Net's tax, then Reset all, and saves.
                PaymentViewModel.Current.TaxOverride.Execute(null);
                var page = new TaxOverrideViewModel { Order = till.Executor.Current.GetVariable<PaymentViewModel>(Constants.VIEW_MODEL_VARIABLE_KEY).Order };
                page.SelectedItem = page.Items.Single(x => x.Item.Product.Name == "Net");
                page.ClearTaxes.Execute(null);
                Assert.Equal(10m, page.SelectedItem.Item.Price);
                page.ResetAll.Execute(null);
                Assert.Equal(new[] { 12m, 12m }, page.Items.Select(x => x.Item.Price));
                page.Save();
                PaymentViewModel.Current.AddPayment(PaymentViewModel.Current.PaymentTypes.First());
                PaymentViewModel.Current.Pay();

                Assert.Null(till.Executor.Current);
                var document = till.Documents.GetDocument(till.Query("SELECT Id FROM Document").Single()[0]);
                // The document totals 12 + 12 = 24, with 2 of tax in each 12 at 20 %, so 4 in all.
                Assert.Equal((24m, 4m), (document.Total, till.Documents.GetDocumentTaxes(document.Id).Sum(x => x.Value)));
                Assert.Equal(new[] { ("Gross", 12m), ("Net", 12m) }, document.Items.Select(x => (x.Product.Name, x.Price)).OrderBy(x => x.Item1));
            }
        }

        [Fact]
        public void SameProductAddedTwiceRaisesTheSummaryWithTheDoubledTotal()
        {
            using (var till = new Till())
            {
                var cola = till.Product("Cola", 2.4m, 20);
                var order = till.NewOrder();
                till.Add(order, cola, 1);
                // The view model is made after the first add, so only the notifications from the
                // second add are recorded. Summary must be among them, with a total of 2 × 2.4 =
                // 4.8.
                var view = new OrderViewModel(order);
                var changed = new List<string>();
                view.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

                till.Add(order, cola, 1);

                Assert.Contains(nameof(OrderViewModel.Summary), changed);
                Assert.Equal(4.8m, view.Summary.Total);
            }
        }

        [Fact]
        public void EstimateCanBeClearedAtOnceAndLocksTheLinesOfAnUnsavedOrder()
        {
            using (var till = new Till())
            {
                var order = till.NewOrder();
                till.Add(order, till.Product("Cola", 2.4m, 20), 1);

                // The main view's Estimate step without its printing; the main view follows without a reload.
                till.Run(Till.Chain("Storage.Order.Estimate", "Estimate.CreateEstimate"), ("Order", order));
                // The estimate locks the order in memory, and saving carries the lock to the
                // stored line.
                Assert.True(order.IsLocked);
                till.SaveOrder(order);
                Assert.True(till.Orders.GetOrder(order.OrderNumber, till.User.Id).Single().IsLocked);

                // Clearing the estimate unlocks the order both in memory and in storage, without a
                // second save.
                till.Run("Brinevex.Pos.Order.Estimate.Clear", ("Order", order));
                Assert.False(order.IsLocked);
                Assert.False(till.Orders.GetOrder(order.OrderNumber, till.User.Id).Single().IsLocked);
            }
        }
    }
}
