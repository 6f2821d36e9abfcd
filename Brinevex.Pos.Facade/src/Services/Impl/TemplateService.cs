/*
 * A thin service over the template repository: each method forwards its arguments unchanged and
 * returns the repository's result. Lookup, search, fallback and deletion behaviour therefore all
 * come from the repository.
 */
namespace Brinevex.Pos.Facade.Services.Impl
{
    using Brinevex.Pos.Facade.Persistence;
    using System;
    using System.Collections.Generic;

    public class TemplateService : ITemplateService
    {
        private readonly ITemplateRepository repository;

        public TemplateService(ITemplateRepository repository)
        {
            this.repository = repository;
        }

        public void Delete(string name)
        {
            repository.Delete(name);
        }

        public List<Tuple<string, string>> FindTemplates(string searchText)
        {
            return repository.FindTemplates(searchText);
        }

        public string GetTemplate(string name)
        {
            return repository.GetTemplate(name);
        }

        /// <summary>
        /// The fallback is handed to the repository, which decides when it is returned.
        /// </summary>
        public string GetTemplate(string name, string fallback)
        {
            return repository.GetTemplate(name, fallback);
        }

        public void SaveTemplate(string name, string value)
        {
            repository.SaveTemplate(name, value);
        }
    }
}
