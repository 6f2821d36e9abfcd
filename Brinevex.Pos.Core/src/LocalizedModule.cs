using Brinevex.Common.Text;
using Brinevex.Modularity;
using System.IO;
using System.Reflection;

namespace Brinevex.Pos.Core
{
    /// <summary>
    /// A module with its own translations: when it is created, the current language's file in the
    /// folder its LocalizedAssemblyLocationAttribute names joins the translation table.
    /// </summary>
    public abstract class LocalizedModule : IModule
    {
        protected LocalizedModule()
        {
            var location = GetType().GetCustomAttribute<LocalizedAssemblyLocationAttribute>();

            if (location != null && !string.IsNullOrEmpty(TranslationService.Language))
            {
                TranslationService.LoadTranslation(Path.Combine(location.Location, TranslationService.Language + ".lang"));
            }
        }

        public abstract void Initialize();
    }
}
