/*
 * Module settings for the SQL Server connection, the chosen cash register, the last backup
 * location and license warning suppression, loaded through the Configuration attribute and base
 * class.
 */
using Brinevex.Common;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Attributes;
using Brinevex.Pos.Core.Models;
using System;

namespace Brinevex.Networking
{
    [Configuration("Config.xml", "Brinevex.Networking", true)]
    public class Config : Configuration<Config>
    {
        public string Server { get; set; }

        public string Database { get; set; }

        public int Timeout { get; set; } = 30;

        /// <summary>
        /// The SQL Server login; when empty the Windows login is used.
        /// </summary>
        public string Username { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// True only when server and database are non-empty and a cash register has been picked.
        /// </summary>
        public bool IsConnectionSet => Server.IsNotNullOrEmpty() && Database.IsNotNullOrEmpty() && CashRegister != null;

        public CashRegister CashRegister { get; set; }

        public string LastBackupPath { get; set; }

        /// <summary>
        /// LicenseManager skips its expiry warnings while this local time is at or after now.
        /// </summary>
        public DateTime? HideGracePeriodWarningUntil { get; set; }
    }
}
