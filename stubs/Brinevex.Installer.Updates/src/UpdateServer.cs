// Stand-in for the vendor's module update server, which can't be had here. For a module it offers
// the newest "<version>.exe" of the "<source>/<module name>" folder, when that version is newer
// than the installed one (or the installed one is unknown), with the file's URL and MD5 hash. The
// installed version is the one the installer shows: an assembly's product version, to which the SDK
// appends "+<source revision>", or a manifest's "3.1 (1.0.0+<source revision>)"; its leading
// numbers count, a missing part as 0.
using Brinevex.Pos.Common.Helpers;
using Brinevex.Realm.Models;
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Brinevex.Installer.Updates
{
    public class UpdateServer
    {
        private readonly string source;

        public UpdateServer(string source)
        {
            this.source = source;
        }

        public Update GetUpdate(string moduleName, string installedVersion)
        {
            if (string.IsNullOrEmpty(source) || string.IsNullOrEmpty(moduleName) || !Directory.Exists(Path.Combine(source, moduleName)))
            {
                return null;
            }

            var newest = Directory.GetFiles(Path.Combine(source, moduleName), "*.exe")
                .Select(file => (File: file, Version: Version.TryParse(Path.GetFileNameWithoutExtension(file), out var version) ? version : null))
                .Where(x => x.Version != null)
                .OrderByDescending(x => x.Version)
                .FirstOrDefault();

            if (newest.File == null || (Version.TryParse(Regex.Match(installedVersion ?? "", @"^\d+\.\d+(\.\d+){0,2}").Value, out var installed) && Normalize(newest.Version) <= Normalize(installed)))
            {
                return null;
            }

            return new Update
            {
                Version = newest.Version.ToString(),
                Url = new Uri(newest.File).AbsoluteUri,
                MD5Hash = SystemHelper.GetMD5HashFor(newest.File)
            };
        }

        private static Version Normalize(Version version) => new Version(version.Major, version.Minor, Math.Max(version.Build, 0), Math.Max(version.Revision, 0));
    }
}
