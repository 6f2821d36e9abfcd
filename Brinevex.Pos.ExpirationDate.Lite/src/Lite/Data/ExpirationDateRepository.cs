/*
 * Keeps at most one expiration date per document item in SQLite, keyed by the item's id, and reads
 * it back through the base class's Get. Save converts a batch of items into commands: an item with
 * a date gets an upsert, and an item without one gets a delete. The commands are then handed to
 * Execute together in one call.
 */
using Brinevex.Data.SQLite;
using Brinevex.Pos.ExpirationDate.Models;
using Brinevex.Pos.ExpirationDate.Persistence;
using System;
using System.Collections.Generic;

namespace Brinevex.Pos.ExpirationDate.Lite.Data
{
    class ExpirationDateRepository : Repository, IExpirationDateRepository
    {
        private static string GET_EXPIRATION_DATE = "SELECT ExpirationDate FROM DocumentItemExpirationDate WHERE DocumentItemId=:Id";
        private static string INSERT_EXPIRATION_DATE = "INSERT OR REPLACE INTO DocumentItemExpirationDate (DocumentItemId, ExpirationDate) VALUES (:Id, :Date)";
        private static string DELETE_EXPIRATION_DATE = "DELETE FROM DocumentItemExpirationDate WHERE DocumentItemId=:Id";

        public DateTime? GetExpirationDate(object documentItemId)
        {
            return Get<DateTime?>(GET_EXPIRATION_DATE, SQLiteQueryParameter.Single("Id", documentItemId));
        }

        public void Save(List<DocumentItemExpirationDate> items)
        {
            List<PreparedCommand> commands = new List<PreparedCommand>();

            foreach (var item in items)
            {
                // A missing date removes the item's row rather than storing a null, so clearing a
                // date leaves no record behind.
                if(item.ExpirationDate.HasValue)
                { 
                    // INSERT OR REPLACE lets saving the same item again overwrite its stored date
                    // instead of adding a second insert path.
                    commands.Add(new PreparedCommand(INSERT_EXPIRATION_DATE,
                            new SQLiteQueryParameter[]
                            {
                                new SQLiteQueryParameter("Id", item.DocumentItem.Id),
                                new SQLiteQueryParameter("Date", item.ExpirationDate)
                            }));
                }
                else
                {
                    commands.Add(new PreparedCommand(DELETE_EXPIRATION_DATE,
                            SQLiteQueryParameter.Single("Id", item.DocumentItem.Id)));
                }
            }

            // All commands are collected first and run in a single Execute call, in the same order
            // as the items.
            Execute(commands);
        }
    }
}
