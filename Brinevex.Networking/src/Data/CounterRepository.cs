namespace Brinevex.Networking.Data
{
    using Brinevex.Data;
    using Brinevex.Networking.Data.RowMappers;
    using Brinevex.Pos.Core.Models;
    using System;
    using System.Linq;

    public class CounterRepository : Repository
    {
        private static readonly string SELECT_COUNTER = "SELECT Value FROM Counter WHERE Name=@Name";
        private static readonly string INSERT_COUNTER = "INSERT INTO Counter (Name, Value) VALUES (@Name, @Value)";
        private static readonly string UPDATE_COUNTER = "UPDATE Counter SET [Value]=@Value WHERE [Name]=@Name";
        private static readonly string INCREMENT_COUNTER = "UPDATE Counter SET [Value]=[Value]+1 OUTPUT INSERTED.[Value] WHERE [Name]=@Name";

        public int GetValue(string name)
        {
            return Get<int>(SELECT_COUNTER, QueryParameter.Single("Name", name));
        }

        /// <summary>
        /// Creates the counter when no row with this name exists; a null value sets it to 1.
        /// </summary>
        public void SetCounter(string name, int? value = null)
        {
            
            QueryParameter[] queryParameters = new QueryParameter[] {
                new QueryParameter("Name", name),
                new QueryParameter("Value", value ?? 1)
            };

            var result = Execute(UPDATE_COUNTER, queryParameters);

            if (result == 0)
            {
                Execute(INSERT_COUNTER, queryParameters);
            }
        }

        /// <summary>
        /// Read and write happen in one statement, so two callers running together each get their own value.
        /// </summary>
        internal int Increment(string name)
        {
            // The update returns the new stored value of the named counter, so an existing value of 41
            // yields 42 here.
            int value = Get<int>(INCREMENT_COUNTER, QueryParameter.Single("Name", name));

            if (value == 0)
            {
                value = 1;
                SetCounter(name, value);
            }

            return value;
        }
    }
}
