using System.Linq;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Core.Validation;
using Brinevex.Pos.Facade.Services;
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
        /// Save names a WPF type, so it can't run here).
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

        /// <summary>
        /// The onboarding setup step's company page, which its Next saves: the name and country
        /// entered on its CompanyViewModel, checked and stored as its Save does (whose body names a
        /// WPF type, so it can't run here), are what the page opened again shows.
        /// </summary>
        [Fact]
        public void SetupStepCompanyPageIsSavedAndReadBack()
        {
            using (var till = new Till())
            {
                var page = new CompanyViewModel { Name = "Corner Shop" };
                page.SelectedCountry = page.Countries.Single(x => x.Code == "HR");
                Assert.True(ModelValidator.Validate(page.Company).IsValid);
                BrinevexContainer.Resolve<ICompanyService>().Save(page.Company);

                var read = new CompanyViewModel();
                Assert.Equal("Corner Shop", read.Name);
                Assert.Same(read.Countries.Single(x => x.Code == "HR"), read.SelectedCountry);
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
