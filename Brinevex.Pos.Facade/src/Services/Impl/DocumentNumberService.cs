/*
 * Builds a document number by plain text substitution: it settles on a pattern, then replaces each
 * placeholder everywhere it appears.
 */
namespace Brinevex.Pos.Facade.Services.Impl
{
    using Brinevex.Modularity.Infrastructure;
    using Brinevex.Pos.Core.Models;

    /// <summary>
    /// Fills a number pattern such as "%YEAR%-%TYPE%-%COUNTER%". Without a pattern it takes the
    /// template "Document.Number.Pattern.&lt;type code&gt;", then "Document.Number.Pattern", then
    /// the default.
    /// </summary>
    public class DocumentNumberService : IDocumentNumberService
    {
        private const string PATTERN_TEMPLATE = "Document.Number.Pattern";
        private const string DEFAULT_PATTERN = "%YEAR%-%TYPE%-%COUNTER%";

        public string GetNextDocumentNumberFor(Document document, int counter, string pattern = null)
        {
            if (string.IsNullOrEmpty(pattern))
            {
                var templates = BrinevexContainer.Resolve<ITemplateService>();

                // With no type code, the key ends in a bare dot. If no template service is
                // registered, the pattern stays null and the default applies.
                pattern = templates?.GetTemplate($"{PATTERN_TEMPLATE}.{document.DocumentType?.Code}")
                    ?? templates?.GetTemplate(PATTERN_TEMPLATE);

                // An empty type template does not fall back to the general one, because ?? catches
                // only null, so it goes straight to the default.
                if (string.IsNullOrEmpty(pattern))
                {
                    pattern = DEFAULT_PATTERN;
                }
            }

            // Replace is case-sensitive and the counter is not padded, so type INV with counter 42
            // gives the year, then -INV-42. A null type code removes %TYPE%, and the document must
            // not be null.
            return pattern.Replace("%YEAR%", document.Date.Year.ToString())
                .Replace("%TYPE%", document.DocumentType?.Code)
                .Replace("%COUNTER%", counter.ToString());
        }
    }
}
