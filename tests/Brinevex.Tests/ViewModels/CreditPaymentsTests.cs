using System.Linq;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Services;
using Brinevex.Storage.Local.Services;
using Brinevex.Tests.Storage;
using Xunit;
using CreditPaymentDocument = Brinevex.Pos.ViewModels.ManageCreditPaymentsViewModel.CreditPaymentDocument;

namespace Brinevex.Tests.ViewModels
{
    [Collection(TillCollection.Name)]
    public class CreditPaymentsTests
    {
        /// <summary>
        /// A 10.00 credit sale on the credit payments screen with the manual distribution: its row
        /// as the screen loads it (its view model's constructor takes WPF, so the rows are made as
        /// it makes them), whose balance is what a payment may take, then a cash payment of 10.00
        /// distributed to it as the screen's save does.
        /// </summary>
        [Fact]
        public void CreditSaleIsListedWithItsBalanceAndItsPaymentIsDistributedToIt()
        {
            using (var till = new Till())
            {
                var customer = new Customer { Name = "Acme", IsCustomer = true };
                new CustomerService(till.Db.File).Save(customer);
                var credit = new PaymentType { Name = "Credit", MarkAsPaid = false };
                till.Documents.SavePaymentType(credit);
                var order = till.NewOrder();
                order.Customer = customer;
                till.Add(order, till.Product("Tea", 10m, 10), 1);
                till.Pay(order, new Payment(credit, 10m));

                var service = BrinevexContainer.Resolve<ICreditService>();
                var sale = new CreditPaymentDocument(service.GetUnpaidDocuments(customer).Single());
                Assert.Equal((10m, 10m), (service.GetBalance(customer), sale.Balance));

                var cash = till.Documents.GetPaymentTypes().First(x => x.MarkAsPaid);
                service.UpdateBalance(customer, new Payment(cash, 10m), new[] { sale.Document }.ToList());
                Assert.Equal(0m, service.GetBalance(customer));
                Assert.Equal((long)PaidStatus.Paid, till.Query("SELECT PaidStatus FROM Document").Single()[0]);
            }
        }
    }
}
