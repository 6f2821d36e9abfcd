using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Brinevex.Pos.Common.Helpers
{
    /// <summary>
    /// Finds .frx templates under the application root: the user's own copy in Templates\user
    /// first, then what a template resolver gives, then the copy for the text direction in
    /// Templates\Rtl or Templates\Ltr.
    /// </summary>
    public static class ReportFileHelper
    {
        public static string GetLocalFileName(string templateName, bool isRightToLeft)
        {
            if (string.IsNullOrEmpty(templateName))
                return null;

            return IsUsingCustomTemplate(templateName) ? GetUserFileName(templateName) : GetStandardFileName(templateName, isRightToLeft);
        }

        public static bool IsUsingCustomTemplate(string templateName)
        {
            return File.Exists(GetUserFileName(templateName));
        }

        /// <summary>
        /// Runs the action with the template's path. When the user's own copy is used and the action
        /// throws, it runs again with the standard template and the exception, so the caller can ask
        /// whether to go on; errors with the standard template reach the caller.
        /// </summary>
        public static void Try(string templateName, bool isRightToLeft, Action<string, Exception> action)
        {
            if (string.IsNullOrEmpty(templateName) || !IsUsingCustomTemplate(templateName))
            {
                action(GetLocalFileName(templateName, isRightToLeft), null);
                return;
            }

            try
            {
                action(GetUserFileName(templateName), null);
            }
            catch (Exception ex)
            {
                action(GetStandardFileName(templateName, isRightToLeft), ex);
            }
        }

        private static string GetUserFileName(string templateName)
        {
            return string.Format(@"{0}\Templates\user\{1}.frx", ApplicationData.Instance.RootDirectory, templateName);
        }

        private static string GetStandardFileName(string templateName, bool isRightToLeft)
        {
            // Resolvers with the highest Order are asked first; the first path one gives is used.
            var resolved = (BrinevexContainer.Resolve<ItemsLocator>()?.GetItems<IPrintTemplateFileResolver>() ?? Enumerable.Empty<IPrintTemplateFileResolver>())
                .OrderByDescending(x => x.GetType().GetCustomAttribute<OrderAttribute>()?.Order ?? int.MinValue)
                .Where(x => x.CanResolve(templateName))
                .Select(x => x.Resolve(templateName))
                .FirstOrDefault(x => x != null);

            return resolved ?? string.Format(@"{0}\Templates\{1}\{2}.frx", ApplicationData.Instance.RootDirectory, isRightToLeft ? "Rtl" : "Ltr", templateName);
        }
    }
}
