using System;

namespace Brinevex.Pos.Core
{
    /// <summary>
    /// Names the file that a Configuration&lt;T&gt; is kept in: beside the settings class's
    /// assembly, in a sub-folder of it, or, for machine-wide settings, in a folder of the local
    /// application data.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class ConfigurationAttribute : Attribute
    {
        public ConfigurationAttribute(string fileName, string directoryName = null, bool isInApplicationData = false)
        {
            FileName = fileName;
            DirectoryName = directoryName;
            IsInApplicationData = isInApplicationData;
        }

        public string FileName { get; }

        public string DirectoryName { get; }

        public bool IsInApplicationData { get; }
    }
}
