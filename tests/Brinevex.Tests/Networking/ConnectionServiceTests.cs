/*
 * Checks that connecting fails when the configured server name is null or empty, even with a
 * database and cash register set. The test changes the shared Configuration<Config> instance, so
 * it saves the three values first and restores them in finally. The "Pro settings" collection
 * keeps it from running in parallel with other tests in that collection.
 */
using Brinevex.Networking;
using Brinevex.Networking.Services;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Xunit;

namespace Brinevex.Tests.Networking
{
    [Collection("Pro settings")]
    public class ConnectionServiceTests
    {
        [Fact]
        public void ConnectionDetailsWithoutAServerNameAreRefusedBeforeAnyConnection()
        {
            var config = Configuration<Config>.Instance;
            var (server, database, register) = (config.Server, config.Database, config.CashRegister);

            try
            {
                // The database and register are filled so that the server name is the only missing
                // detail.
                config.Database = "brinevex";
                config.CashRegister = new CashRegister { Id = 1, Name = "POS 1" };

                foreach (var name in new[] { null, "" })
                {
                    config.Server = name;

                    Assert.False(config.IsConnectionSet);
                    Assert.False(new ConnectionService().Connect());
                }
            }
            finally
            {
                (config.Server, config.Database, config.CashRegister) = (server, database, register);
            }
        }
    }
}
