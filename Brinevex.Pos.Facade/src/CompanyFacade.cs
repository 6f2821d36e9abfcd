/*
 * Forwards saving and reading the company to an ICompanyService; reading substitutes an empty
 * Company when the service returns null.
 */
namespace Brinevex.Pos.Facade
{
    using Core;
    using Core.Models;
    using Services;
    using System;
    using System.Linq;
    using Brinevex.Modularity.Infrastructure;

    [Obsolete("Use ICompanyService from container")]
    public class CompanyFacade : Singleton<CompanyFacade>
    {
        /// <summary>
        /// Resolved from the container on every access, not cached.
        /// </summary>
        private ICompanyService Service => BrinevexContainer.Resolve<ICompanyService>();

        public void Save(Company company)
        {
            Service.Save(company);
        }

        public Company GetCompany()
        {
            return Service.GetCompany() ?? new Company();
        }
    }
}
