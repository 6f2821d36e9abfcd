/*
 * Rebuilds database indexes by running the Reindex script from the project resources on a new
 * connection to the configured server and database, using Windows integrated authentication; the
 * connection and command are disposed once the script finishes.
 */
using System.Data.SqlClient;
using Brinevex.Pos.Core;

namespace Brinevex.Networking.Data
{
    internal class SystemRepository
    {
        internal void OptimizeDatabase()
        {
            using (var conn = new SqlConnection("Data Source=" + Configuration<Config>.Instance.Server + ";" + "Initial Catalog=" + Configuration<Config>.Instance.Database + ";Integrated Security=true;"))
            {
                conn.Open();

                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = Properties.Resources.Reindex;

                    cmd.ExecuteNonQuery();
                }
            }
        }
    }
}
