/*
 * Folds a two-column result into one dictionary that maps each column 0 value to the list of its
 * column 1 values, keeping row order within each list. For example, rows (1,10), (1,11), (2,10)
 * give {1:[10,11], 2:[10]}, and no rows give an empty dictionary.
 */
using Brinevex.Data;
using System.Collections.Generic;
using System.Data;

namespace Brinevex.Pos.Print.Stations.Pro.Data.RowMappers
{
    internal class EntityPrintStationRowMapper : IDataExtractor<Dictionary<object, List<object>>>
    {
        public IEnumerable<Dictionary<object, List<object>>> Extract(IDataReader reader)
        {
            var dictionary = new Dictionary<object, List<object>>();

            while (reader.Read())
            {
                var entityId = reader.GetValue(0);
                var stationId = reader.GetValue(1);

                if (!dictionary.ContainsKey(entityId))
                {
                    dictionary.Add(entityId, new List<object>() { stationId });
                }
                else
                {
                    dictionary[entityId].Add(stationId);
                }
            }

            return new[] { dictionary };
        }
    }
}
