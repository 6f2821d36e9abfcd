using Brinevex.Pos.Core.Models;

namespace Brinevex.Pos.Facade.Services
{
    /// <summary>
    /// Reads and saves the company profile.
    /// </summary>
    public interface ICompanyService
    {
        Company GetCompany();

        void Save(Company company);
    }
}
