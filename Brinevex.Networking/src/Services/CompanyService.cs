using Brinevex.Networking.Data;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Services;

namespace Brinevex.Networking.Services
{
    /// <summary>
    /// Reads and saves the single company record; a country that the database does not hold yet
    /// is found by its code or added before the company is saved.
    /// </summary>
    public class CompanyService : ICompanyService
    {
        private readonly CompanyRepository companyRepository = new CompanyRepository();
        private readonly CountryRepository countryRepository = new CountryRepository();

        public Company GetCompany()
        {
            return companyRepository.GetCompany() ?? new Company();
        }

        public void Save(Company company)
        {
            if (company.Country != null && (company.Country.Id == null || !countryRepository.Exists(company.Country.Id)))
            {
                var countryId = countryRepository.GetIdByCode(company.Country.Code);

                if (countryId == 0)
                {
                    countryRepository.Insert(company.Country);
                }
                else
                {
                    company.Country.Id = countryId;
                }
            }

            companyRepository.Save(company);
        }
    }
}
