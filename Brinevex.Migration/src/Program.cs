using System;

namespace Brinevex.Migration
{
    /// <summary>
    /// migration up -database "file" -dir "folder": brings the SQLite file up to date with the
    /// folder's scripts; migration up -server "server" -database "name" [-username "login" -password
    /// "password"] -dir "folder" (the Pro MigrationService's form) does so for that SQL Server database,
    /// with the Windows login unless a SQL Server login is given. Prints what it does on standard output; exits with 1 on bad arguments or
    /// a failing script, else 0.
    /// </summary>
    public static class Program
    {
        private const string Usage = "Usage: migration up [-server <server> [-username <login> -password <password>]] -database <file or database> -dir <folder>";

        public static int Main(string[] args)
        {
            string server = null, database = null, directory = null, username = null, password = null;
            var valid = (args.Length == 5 || args.Length == 7 || args.Length == 11) && string.Equals(args[0], "up", StringComparison.OrdinalIgnoreCase);

            for (var i = 1; valid && i < args.Length; i += 2)
            {
                switch (args[i].ToLowerInvariant())
                {
                    case "-server": server = args[i + 1]; break;
                    case "-database": database = args[i + 1]; break;
                    case "-dir": directory = args[i + 1]; break;
                    case "-username": username = args[i + 1]; break;
                    case "-password": password = args[i + 1]; break;
                    default: valid = false; break;
                }
            }

            if (!valid || string.IsNullOrWhiteSpace(database) || string.IsNullOrWhiteSpace(directory) || (args.Length > 5 && string.IsNullOrWhiteSpace(server)) ||
                (args.Length == 11 && (string.IsNullOrWhiteSpace(username) || password == null)))
            {
                Console.WriteLine(Usage);

                return 1;
            }

            try
            {
                (server == null ? new Migrator(database, directory, Console.Out) : new Migrator(server, database, directory, Console.Out, username, password)).Up();

                return 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Migration failed: " + ex.Message);

                return 1;
            }
        }
    }
}
