/*
 * Declares named text templates: lookup with an optional fallback, text search returning string
 * pairs, save and delete by name.
 */
using System;
using System.Collections.Generic;

namespace Brinevex.Pos.Facade.Services
{
    public interface ITemplateService
    {
        string GetTemplate(string name);

        string GetTemplate(string name, string fallback);

        List<Tuple<string, string>> FindTemplates(string searchText);

        void SaveTemplate(string name, string value);

        void Delete(string name);
    }
}
