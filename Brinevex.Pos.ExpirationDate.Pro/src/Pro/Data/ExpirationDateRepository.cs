/*
 * Reads and stores an optional expiration date for each document item in the
 * DocumentItemExpirationDate table. Reads go through the inherited Get helper with a single Id
 * parameter. Save writes every item inside one SQL transaction, upserting items that have a date
 * and deleting the rows of items without one, so a failure leaves none of the batch applied.
 */
using Brinevex.Data;
using Brinevex.Pos.ExpirationDate.Models;
using Brinevex.Pos.ExpirationDate.Persistence;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace Brinevex.Pos.ExpirationDate.Pro.Data
{
    internal class ExpirationDateRepository : Repository, IExpirationDateRepository
    {
        private static string GET_EXPIRATION_DATE = "SELECT ExpirationDate FROM DocumentItemExpirationDate WHERE DocumentItemId=@Id";
        private static string INSERT_EXPIRATION_DATE = "INSERT INTO DocumentItemExpirationDate (DocumentItemId, ExpirationDate) VALUES (@Id, @Date)";
        private static string UPDATE_EXPIRATION_DATE = "UPDATE DocumentItemExpirationDate SET ExpirationDate = @Date WHERE DocumentItemId = @Id";
        private static string DELETE_EXPIRATION_DATE = "DELETE FROM DocumentItemExpirationDate WHERE DocumentItemId=@Id";

        public DateTime? GetExpirationDate(object documentItemId)
        {
            // Looks up the row by DocumentItemId through the Id parameter and returns its
            // ExpirationDate column as a nullable DateTime.
            return Get<DateTime?>(GET_EXPIRATION_DATE, QueryParameter.Single("Id", documentItemId));
        }

        /// <summary>
        /// Expects a non-null list in which each item has a DocumentItem; an empty list just opens
        /// and commits an empty transaction.
        /// </summary>
        public void Save(List<DocumentItemExpirationDate> items)
        {
            using (Connector connector = new Connector())
            {
                // A separate SqlConnection is opened so that one transaction can be passed to
                // every Execute call.
                using (SqlConnection conn = new SqlConnection(Connector.ConnectionString))
                {
                    conn.Open();

                    using (SqlTransaction transaction = conn.BeginTransaction())
                    {
                        try
                        {
                            foreach (var item in items)
                            {
                                if (item.ExpirationDate.HasValue)
                                {
                                    var parameters = new[] {
                                            new QueryParameter("Id", item.DocumentItem.Id),
                                            new QueryParameter("Date", item.ExpirationDate),
                                        };

                                    // Upsert: the UPDATE runs first, and the row is inserted only
                                    // when the UPDATE changes zero rows, as for an item with no
                                    // stored date yet.
                                    if (connector.Execute(UPDATE_EXPIRATION_DATE, parameters, transaction) == 0)
                                    {
                                        connector.Execute(INSERT_EXPIRATION_DATE, parameters, transaction);
                                    }
                                }
                                else
                                {
                                    // A null date removes any stored row; if no row exists, the
                                    // DELETE simply affects nothing.
                                    connector.Execute(DELETE_EXPIRATION_DATE, QueryParameter.Single("Id", item.DocumentItem.Id), transaction);
                                }
                            }

                            transaction.Commit();
                        }
                        catch
                        {
                            // Rollback failures are ignored so that throw; rethrows the original
                            // exception.
                            try
                            {
                                transaction.Rollback();
                            }
                            catch
                            {
                            }

                            throw;
                        }
                    }
                }
            }
        }
    }
}
