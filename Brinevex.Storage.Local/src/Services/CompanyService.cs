/*
 * Reads and saves the single company record, keeping the loaded record in memory. Saving first
 * matches the company's country to a stored row by id, then by code, inserting it if neither
 * matches. It then writes the company and drops the in-memory copy, so the next read goes back to
 * the database.
 */
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Pos.Facade.Services;
using Brinevex.Storage.Local.Data;
namespace Brinevex.Storage.Local.Services
{
    public class CompanyService : LocalService, ICompanyService
    {
        private CompanyRepository companyRepository;
        private CountryRepository countryRepository;

        /// <summary>
        /// Holds the last loaded company; null means the next GetCompany call reads from the
        /// repository.
        /// </summary>
        private Company cachedCompany;

        public CompanyService()
        {
            InitializeRepositories();
        }

        public CompanyService(string databaseFile) : base(databaseFile)
        {
            InitializeRepositories();
        }

        private void InitializeRepositories()
        {
            companyRepository = InitializeRepository<CompanyRepository>();
            countryRepository = InitializeRepository<CountryRepository>();
        }

        public Company GetCompany()
        {
            if (cachedCompany == null)
            {
                // When no company is stored, a blank Company is cached and returned, so later
                // calls get that same instance until Save clears it.
                cachedCompany = companyRepository.GetCompany() ?? new Company();
            }

            return cachedCompany;
        }

        public void Save(Company company)
        {
            var exists = false;
            if (company.Country?.Id != null)
            {
                exists = countryRepository.Exists(company.Country.Id);
            }

            if (!exists && company.Country != null)
            {
                var countryId = countryRepository.GetIdByCode(company.Country.Code);

                // A zero id means no stored country has this code, so the country is inserted;
                // otherwise the company is pointed at the existing row.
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

            cachedCompany = null;
        }

        public override void Dispose(bool disposing)
        {
            companyRepository.Dispose();
            countryRepository.Dispose();

            base.Dispose(disposing);
        }
    }
}
