using System.Linq;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Management.ViewModels;
using Brinevex.Storage.Local.Services;
using Brinevex.Tests.Storage;
using Xunit;

namespace Brinevex.Tests.Management
{
    [Collection(TillCollection.Name)]
    public class CompanyTests
    {
        /// <summary>
        /// The company details as CompanyViewModel saves them through the company service (its
        /// constructor reads the WPF designer flag, so the view model itself can't run here).
        /// </summary>
        [Fact]
        public void CompanyDetailsAreSavedAndReadBack()
        {
            using (var db = new LiteDatabase())
            {
                var service = new CompanyService(db.File);
                var company = service.GetCompany();
                company.Name = "Corner Shop";
                company.TaxNumber = "HR123";
                company.BankAccount.Number = "HR12 3456";
                company.Country = new Country { Name = "Croatia", Code = "HR" };

                service.Save(company);

                var read = new CompanyService(db.File).GetCompany();
                Assert.Equal("Corner Shop", read.Name);
                Assert.Equal("HR12 3456", read.BankAccount.Number);
                Assert.Equal("Croatia", new CustomerService(db.File).GetCountry(read.Country.Id).Name);
            }
        }

        [Fact]
        public void VoidReasonsAreAddedRankedSavedAndDeleted()
        {
            using (var till = new Till())
            {
                var viewModel = new VoidReasonsViewModel();
                var before = viewModel.Items.Count;

                viewModel.NewName = "  ";
                Assert.False(viewModel.Add.CanExecute(null));

                viewModel.NewName = "Broken";
                viewModel.Add.Execute(null);
                viewModel.NewName = "Wrong item";
                viewModel.Add.Execute(null);
                viewModel.Save();

                var read = new VoidReasonsViewModel();
                Assert.Equal(new[] { "Broken", "Wrong item" }, read.Items.Skip(before).Select(x => x.Name));
                Assert.Equal(before + 1, read.Items.Single(x => x.Name == "Wrong item").Rank);

                read.Delete(read.Items.Single(x => x.Name == "Broken"));
                read.Save();

                Assert.DoesNotContain(new VoidReasonsViewModel().Items, x => x.Name == "Broken");
            }
        }
    }
}
