/*
 * Holds local storage settings: the database file path and a nested group of automatic backup
 * options, read under the properties file name in the attribute. Clone replaces the copy's backup
 * group with a clone of this one, so editing the copy's backup options leaves this instance's
 * untouched.
 */
using Brinevex.Pos.Core;
using System;

namespace Brinevex.Storage.Local
{
    [ConfigurationAttribute("Brinevex.Local.properties")]
    public class Config : Configuration<Config>
    {
        private AutoBackupSettings autoBackup;

        public string DatabasePath { get; set; }

        public AutoBackupSettings AutoBackup
        {
            // Created on first read, so callers never get null; assigning null makes the next read
            // create a fresh default group.
            get
            {
                return autoBackup ?? (autoBackup = new AutoBackupSettings());
            }
            set
            {
                this.autoBackup = value;
            }
        }

        public override object Clone()
        {
            var clone = base.Clone() as Config;

            clone.AutoBackup = this.AutoBackup.Clone() as AutoBackupSettings;

            return clone;
        }

        public class AutoBackupSettings : ICloneable
        {
            public bool IsEnabled { get; set; }
            public bool RemoveOldFiles { get; set; }
            /// <summary>
            /// Defaults to 10 days; the module skips cleanup when this is zero or less.
            /// </summary>
            public int DaysToKeep { get; set; } = 10;
            public bool BackupOnStart { get; set; }
            public bool BackupOnClose { get; set; }
            public string DirectoryPath { get; set; }

            public object Clone()
            {
                return MemberwiseClone();
            }
        }
    }
}
