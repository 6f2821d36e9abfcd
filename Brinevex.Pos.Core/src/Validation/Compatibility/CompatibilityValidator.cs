/*
 * Checks a plugin file's version against a minimum listed in CompatibilityManifest.xml in the
 * application root. The static constructor loads the manifest once. When the file is missing or
 * unreadable, manifest stays null and every file passes. Validate looks for the entry whose path,
 * resolved against the root, matches the file's full path, and then compares versions.
 */
namespace Brinevex.Pos.Core.Validation.Compatibility
{
    using System;
    using System.IO;
    using System.Diagnostics;
    using System.Linq;

    using Common.Logging;
    using Common.Text;

    public class CompatibilityValidator
    {
        private static readonly ILogger logger;

        private static CompatibilityManifest manifest;

        private CompatibilityValidator()
        { }

        static CompatibilityValidator()
        {
            logger = LoggerFactory.GetLogger<CompatibilityValidator>();

            string path = Path.Combine(ApplicationData.Instance.RootDirectory, "CompatibilityManifest.xml");

            if (File.Exists(path))
            {
                try
                {
                    manifest = Serializer.FromFile<CompatibilityManifest>(path);
                }
                catch (Exception ex)
                {
                    // The load error is only logged, so manifest stays null.
                    logger.Error(ex);
                }
            }
        }

        private static AssemblyCompatibilityInfo GetCompatibilityInfoFor(string fileName)
        {
            return manifest?.Plugins.FirstOrDefault(x => IsEqual(x.Path, fileName));
        }

        private static bool IsEqual(string relativePath, string fileName)
        {
            string requiredFullPath = Path.GetFullPath(fileName);
            // Leading backslashes are trimmed so that Path.Combine treats the entry as relative
            // and does not drop the root. The comparison ignores case.
            string sourceFullPath = Path.GetFullPath(Path.Combine(ApplicationData.Instance.RootDirectory, relativePath.TrimStart('\\')));

            return requiredFullPath.Equals(sourceFullPath, StringComparison.OrdinalIgnoreCase);
        }

        public static AssemblyCompatibilityResult Validate(string fileName)
        {
            var result = new AssemblyCompatibilityResult()
            {
                CompatibilityInfo = GetCompatibilityInfoFor(fileName)
            };

            if (result.CompatibilityInfo != null)
            {
                var fvi = FileVersionInfo.GetVersionInfo(fileName);

                result.IsCompatible = fvi == null || System.Version.Parse(fvi.FileVersion) >= System.Version.Parse(result.CompatibilityInfo.MinVersion);
            }

            return result;
        }
    }
}
