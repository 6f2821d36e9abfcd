/*
 * Folds two-column rows into one dictionary keyed by the first column, with each key holding its
 * second-column values in the order they were read.
 */
using Brinevex.Data.SQLite;
using System.Collections.Generic;
using System.Data;

namespace Brinevex.Pos.Print.Stations.Lite.Data.RowMappers
{
    public class EntityPrintStationRowMapper : IDataExtractor<Dictionary<object, List<object>>>
    {
        /// <summary>
        /// Keys are the boxed column values, so rows group by value equality of the type the reader
        /// returns. An empty result still yields one empty dictionary, so the repository's First
        /// call has an element to take.
        /// </summary>
        public IEnumerable<Dictionary<object, List<object>>> Extract(IDataReader reader)
        {
            Dictionary<object, List<object>> entityCollection = new Dictionary<object, List<object>>();

            while (reader.Read())
            {
                var entityId = reader.GetValue(0);
                var stationId = reader.GetValue(1);

                if (!entityCollection.ContainsKey(entityId))
                {
                    entityCollection.Add(entityId, new List<object>() { stationId });
                }
                else
                {
                    entityCollection[entityId].Add(stationId);
                }
            }

            // Return as list, so we match IDataExtractor interface definition
            return new List<Dictionary<object, List<object>>>() { entityCollection };
        }
    }
}
