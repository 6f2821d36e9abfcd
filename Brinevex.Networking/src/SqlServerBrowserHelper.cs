/*
 * Finds SQL Server instances and their user databases. GetServers first lists the instances named
 * in the local registry, without duplicates, and then those that SMO finds on the network. The
 * database listings connect to master with the fixed LoginInfo login and read the system catalogs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Brinevex.Data;
using Brinevex.Pos.Core;
using Microsoft.SqlServer.Management.Smo;
using Microsoft.Win32;
using Brinevex.Networking.Resources;

namespace Brinevex.Networking
{
    public class SqlServerBrowserHelper
    {
        private static IEnumerable<string> GetLocalServers()
        {
            // On 64-bit Windows both registry views are read, so 64-bit and 32-bit installations
            // are both found; a name seen in both views is removed later by Distinct.
            if (Environment.Is64BitOperatingSystem)
            {
                using (var key64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine,
                    RegistryView.Registry64))
                {
                    foreach (var instanceName in GetInstanceNamesFromRegistry(key64))
                    {
                        yield return instanceName;
                    }
                }
                using (var key32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine,
                    RegistryView.Registry32))
                {
                    foreach (var instanceName in GetInstanceNamesFromRegistry(key32))
                    {
                        yield return instanceName;
                    }
                }
            }
            else
            {
                foreach (var instanceName in GetInstanceNamesFromRegistry(Registry.LocalMachine))
                {
                    yield return instanceName;
                }
            }
        }

        private static IEnumerable<string> GetInstanceNamesFromRegistry(RegistryKey hive)
        {
            using (RegistryKey key = hive.OpenSubKey(@"Software\Microsoft\Microsoft SQL Server", false))
            {
                if (key == null)
                {
                    // No SQL Server registry key means no local instances.
                    return Enumerable.Empty<string>();
                }

                // InstalledInstances is a multi-string value, read as a string array; any other
                // type gives null and no instances.
                var instances = key.GetValue("InstalledInstances") as string[];

                if (instances == null)
                {
                    return Enumerable.Empty<string>();
                }

                for (var i = 0; i < instances.Length; ++i)
                {
                    // MSSQLSERVER is the default instance, reachable by the machine name alone; a
                    // named instance becomes the machine name, a backslash and the instance name.
                    if (string.Equals(instances[i], "MSSQLSERVER", StringComparison.OrdinalIgnoreCase))
                    {
                        instances[i] = System.Environment.MachineName;
                    }
                    else
                    {
                        instances[i] = System.Environment.MachineName + "\\" + instances[i];
                    }
                }

                // The array is fully built before the key is disposed, and nothing more is read
                // from the key after this return.
                return instances;
            }
        }

        private static string GetFullName(string instance)
        {
            if (instance == "MSSQLSERVER")
            {
                return System.Environment.MachineName;
            }
            else
            {
                return (System.Environment.MachineName + "\\" + instance);
            }
        }


        private static Connector GetConnector(string serverName)
        {
            var connector = new Connector();

            // The caller owns the returned connector; both database methods dispose it with using.
            connector.Connect(serverName, @"master", LoginInfo.Name, LoginInfo.Password);

            return connector;
        }

        public static IEnumerable<string> GetServers()
        {
            foreach(var item in GetLocalServers().Distinct())
            {
                yield return item;
            } 

            // SMO browses the network for instances; names found here are not checked against the
            // local list.
            DataTable dt = SmoApplication.EnumAvailableSqlServers(false);

            foreach (DataRow sqlServer in dt.Rows)
            {
                var name = sqlServer["Server"].ToString();
                // An empty Instance column marks a default instance, which is listed by server
                // name only.
                var instanceName = sqlServer["Instance"]?.ToString();

                if (!string.IsNullOrEmpty(instanceName))
                {
                    yield return name + @"\" + instanceName;
                }
                else
                {
                    yield return name;
                }
            }
        }

        public static IEnumerable<string> GetDatabases(string serverName)
        {
            using (var connector = GetConnector(serverName))
            {
                // dbid above 4 skips the four system databases master, tempdb, model and msdb.
                return connector.Select<string>(@"SELECT [name] FROM master.dbo.sysdatabases WHERE dbid > 4 ORDER BY [name]");
            }
        }

        public static IEnumerable<DatabaseStatus> GetDatabaseStatus(string serverName)
        {
            using (var connector = GetConnector(serverName))
            {
                // Column aliases match the DatabaseStatus property names, and state maps onto
                // DatabaseState; the database_id filter is the same one GetDatabases applies.
                return connector.SelectEntities<DatabaseStatus>(@"SELECT Name, state AS State, state_desc AS StateDescription, is_auto_close_on AS IsAutoCloseOn FROM sys.databases WHERE database_id > 4 ORDER BY [name]");
            }
        }
    }
}
