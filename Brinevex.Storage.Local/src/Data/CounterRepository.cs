/*
 * Keeps named long counters in the Counter table, with calls to read a value, set one, or step it
 * up by one.
 */
using Brinevex.Common.Logging;
using Brinevex.Data.SQLite;
using Brinevex.Pos.Core.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brinevex.Storage.Local.Data
{
    public class CounterRepository : Repository
    {
        #region SQL Queries

        private static readonly string SELECT_COUNTER = "SELECT Value FROM Counter WHERE Name=:Name";
        private static readonly string UPDATE_COUNTER = "INSERT OR REPLACE INTO Counter (Name, Value) VALUES (:Name, :Value)";
        #endregion

        public long GetValue(string name)
        {
            return Get<long>(SELECT_COUNTER, SQLiteQueryParameter.Single("Name", name));
        }

        public void SetCounter(string name, long? value = null)
        {
            // A null value stores 1, and INSERT OR REPLACE either creates the counter or
            // overwrites it.
            Execute(UPDATE_COUNTER, new SQLiteQueryParameter("Name", name), new SQLiteQueryParameter("Value", value.GetValueOrDefault(1)));
        }

        internal long Increment(string name)
        {
            // The read and the write are two separate calls. For example, a stored 41 is written
            // back as 42, and 42 is returned.
            var currentValue = GetValue(name);

            currentValue++;

            SetCounter(name, value: currentValue);

            return currentValue;
        }
    }
}
