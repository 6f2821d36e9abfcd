using System;

namespace Brinevex.Migration
{
    /// <summary>
    /// migration up -database "file" -dir "folder": brings the SQLite file up to date with the
    /// folder's scripts. Prints what it does on standard output; exits with 1 on bad arguments or
    /// a failing script, else 0.
    /// </summary>
    public static class Program
    {
        private const string Usage = "Usage: migration up -database <file> -dir <folder>";

        public static int Main(string[] args)
        {
            string database = null, directory = null;
            var valid = args.Length == 5 && string.Equals(args[0], "up", StringComparison.OrdinalIgnoreCase);

            for (var i = 1; valid && i < args.Length; i += 2)
            {
                switch (args[i].ToLowerInvariant())
                {
                    case "-database": database = args[i + 1]; break;
                    case "-dir": directory = args[i + 1]; break;
                    default: valid = false; break;
                }
            }

            if (!valid || string.IsNullOrWhiteSpace(database) || string.IsNullOrWhiteSpace(directory))
            {
                Console.WriteLine(Usage);

                return 1;
            }

            try
            {
                new Migrator(database, directory, Console.Out).Up();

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
