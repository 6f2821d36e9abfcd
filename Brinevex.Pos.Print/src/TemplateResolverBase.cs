/*
 * Base for print template resolvers that swap one template name for an alternative file.
 * CanResolve matches the requested name case-insensitively against TemplateName, and Resolve
 * builds a path under the application's Templates folder to ResolvedTemplateName, but only while
 * the A5 invoice setting is on.
 */
using Brinevex.Common.Text;
using Brinevex.Modularity;
using Brinevex.Pos.Common;
using Brinevex.Pos.Core;
using System;

namespace Brinevex.Pos.Print
{
    public abstract class TemplateResolverBase : IPrintTemplateFileResolver
    {
        /// <summary>
        /// With root "C:\App", a right-to-left language and "InvoiceA5", the path is
        /// "C:\App\Templates\Rtl\InvoiceA5.frx".
        /// </summary>
        private const string DIR_FILE_PATTERN = "{0}\\Templates\\{1}\\{2}.frx";
        private const string RTL_DIR = "Rtl";
        private const string LTR_DIR = "Ltr";

        protected abstract string TemplateName { get; }
        protected abstract string ResolvedTemplateName { get; }

        public void Initialize()
        {
        }

        public bool CanResolve(string templateName)
        {
            return TemplateName.Equals(templateName, StringComparison.OrdinalIgnoreCase);
        }

        public string Resolve(string templateName)
        {
            if (Configuration<Config>.Instance.InvoiceSettings.IsUsingA5Template)
            {
                // The templateName argument is not used; the path always points to
                // ResolvedTemplateName.
                return string.Format(DIR_FILE_PATTERN, ApplicationData.Instance.RootDirectory, TranslationService.IsRightToLeft ? RTL_DIR : LTR_DIR, ResolvedTemplateName);
            }

            // Returns null while A5 templates are off, even for a matching name.
            return null;
        }
    }
}
