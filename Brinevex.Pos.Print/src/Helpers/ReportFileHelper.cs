/*
 * Resolves a template name to a .frx path under the application root, trying a user copy first,
 * then the current language folder, then the "en" folder.
 */
using Brinevex.Pos.Core;
using System.IO;

namespace Brinevex.Pos.Print.Helpers
{
    public static class ReportFileHelper
    {
        /// <summary>
        /// Gets local path to template
        /// </summary>
        public static string GetLocalFileName(string templateName)
        {
            // Null or empty names return null rather than a path.
            if (string.IsNullOrEmpty(templateName))
                return null;

            string result = string.Format(@"{0}\Templates\user\{1}.frx", ApplicationData.Instance.RootDirectory, templateName);

            if (!File.Exists(result))
            {
                result = string.Format(@"{0}\Templates\{1}\{2}.frx", ApplicationData.Instance.RootDirectory, ApplicationData.Instance.Language, templateName);
            }

            if (!File.Exists(result))
            {
                result = string.Format(@"{0}\Templates\{1}\{2}.frx", ApplicationData.Instance.RootDirectory, "en", templateName);
            }

            // If no candidate exists, the "en" path is still returned, so callers cannot assume
            // the file exists.
            return result;
        }
    }
}
