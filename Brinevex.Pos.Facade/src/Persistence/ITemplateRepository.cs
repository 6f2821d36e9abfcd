/*
 * Stores named text templates: one can be read by name, optionally with a fallback, found by
 * prefix as pairs of strings, saved and deleted.
 */
using System;
using System.Collections.Generic;

namespace Brinevex.Pos.Facade.Persistence
{
    public interface ITemplateRepository
    {
        string GetTemplate(string name);

        string GetTemplate(string name, string fallback);

        List<Tuple<string, string>> FindTemplates(string prefix);

        void SaveTemplate(string name, string value);

        void Delete(string name);
    }
}
