/*
 * Sets up the print module. It registers a PrintService instance as IPrintService, clears the
 * PrinterFactory cache on every settings change, and collects the translation keys that report
 * templates can use. Those keys come from the module's English language file and are stored,
 * sorted, in FastReportExtension.Keys.
 */
using Brinevex.Common;
using Brinevex.Common.Helpers;
using Brinevex.Common.Logging;
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Core;
using Brinevex.Pos.Facade.Services;
using Brinevex.Pos.Print.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Brinevex.Pos.Print
{
    [Module(Name = "Brinevex.Pos.Print")]
    [LocalizedAssemblyLocation("Modules\\Brinevex.Pos.Print\\Lang")]
    public class PrintModule : LocalizedModule
    {
        /// <summary>
        /// Inside a static field initializer the current method is the type initializer, so
        /// DeclaringType resolves to PrintModule.
        /// </summary>
        static ILogger logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const string LANG_DIR = "Modules\\Brinevex.Pos.Print\\Lang";

        public override void Initialize()
        {
            logger.Debug("Initializing Brinevex.Pos.Print module");

            BrinevexContainer.Register<IPrintService>(new PrintService());

            EventAggregator.Instance.GetEvent<SettingsChangedEvent>()
                .Subscribe(OnSettingsChanged);

            LoadTemplateTranslationKeys();
        }

        private void OnSettingsChanged(SettingsChangedPayload obj)
        {
            // Every settings change, whatever it touched, clears the PrinterFactory cache.
            PrinterFactory.ClearCache();
        }

        private void LoadTemplateTranslationKeys()
        {
            // A relative path, resolved against the process's current working directory; when the
            // file is absent, FastReportExtension.Keys is left as it was.
            var translationsFile = $"{LANG_DIR}\\en.lang";

            if (System.IO.File.Exists(translationsFile))
            {
                // That prefix is 13 characters long. Keys under it are exposed without it, so
                // Print.Labels.Total becomes Total, while all other keys stay whole.
                int prefixLength = "Print.Labels.".Length;

                // Only descendants of the Language root that carry a Text attribute become keys;
                // each key is the element's path as returned by GetPath(".").
                var keys = XDocument.Load(translationsFile).Element("Language").Descendants()
                    .Select(element => new { Key = element.GetPath("."), Exists = element.Attribute("Text") != null })
                    .Where(x => x.Exists)
                    .Select(x => x.Key.StartsWith("Print.Labels.") ? x.Key.Remove(0, prefixLength) : x.Key)
                    .ToList();

                // Sorted with the default string comparer, which is culture-sensitive.
                keys.Sort();

                FastReportExtension.Keys = keys;
            }
        }
    }
}
