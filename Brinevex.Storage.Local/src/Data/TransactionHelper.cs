/*
 * Runs a caller's action against a newly opened connection to the given data file inside one
 * transaction. The transaction is committed if the action returns. If the action throws, the
 * exception is logged, the transaction is rolled back and the exception is rethrown. The action
 * gets both the Connector and its connection, so its statements join the same transaction.
 */
using Brinevex.Common.Logging;
using Brinevex.Data.SQLite;
using System;
using System.Data.SQLite;

namespace Brinevex.Storage.Local.Data
{
    /// <summary>
    /// Runs statements on one connection in one transaction.
    /// </summary>
    internal static class TransactionHelper
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger(typeof(TransactionHelper));

        /// <summary>
        /// Commits when the action returns; otherwise rolls back and rethrows its exception.
        /// </summary>
        internal static void Run(string dataFile, Action<Connector, SQLiteConnection> action)
        {
            using (var connector = new Connector(dataFile))
            using (var connection = connector.GetConnection())
            {
                // The connection has to be open before BeginTransaction can start a transaction on
                // it.
                connection.Open();

                using (var transaction = connection.BeginTransaction())
                {
                    try
                    {
                        action(connector, connection);

                        transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex);

                        try
                        {
                            // A failing rollback is only logged, so the caller still receives the
                            // action's exception and not the rollback's.
                            transaction.Rollback();
                        }
                        catch (Exception rollbackEx)
                        {
                            logger.Error("Error occured while trying to rollback transaction", rollbackEx);
                        }

                        // A bare throw keeps the original stack trace.
                        throw;
                    }
                }
            }
        }
    }
}
