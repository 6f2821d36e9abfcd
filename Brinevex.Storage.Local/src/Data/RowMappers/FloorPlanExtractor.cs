/*
 * Groups joined rows into floor plans keyed by the id in column 0, adding the table described in
 * columns 2 to 8 to that plan whenever column 2 is not null.
 */
using Brinevex.Data.SQLite;
using Brinevex.Pos.Core.Models;
using System.Collections.Generic;
using System.Data;

namespace Brinevex.Storage.Local.Data.RowMappers
{
    public class FloorPlanExtractor : IDataExtractor<FloorPlan>
    {
        public IEnumerable<FloorPlan> Extract(IDataReader reader)
        {
            var result = new Dictionary<object, FloorPlan>();

            while (reader.Read())
            {
                var id = reader.GetValue(0);

                // Name and color come from the first row for a plan; later rows for the same id
                // only add tables.
                if (!result.ContainsKey(id))
                {
                    var floorPlan = new FloorPlan
                    {
                        Id = id,
                        Name = reader.GetString(1),
                        Color = reader.GetNullableString(9)
                    };

                    result.Add(id, floorPlan);
                }

                if (!reader.IsDBNull(2))
                {
                    var table = new FloorPlanTable
                    {
                        Id = reader.GetValue(2),
                        Name = reader.GetString(3),
                        X = reader.GetDouble(4),
                        Y = reader.GetDouble(5),
                        Width = reader.GetDouble(6),
                        Height = reader.GetDouble(7),
                        IsRound = reader.GetBoolean(8)
                    };

                    // Each row with a table adds a new FloorPlanTable; tables are not checked
                    // against those added from earlier rows.
                    result[id].Items.Add(table);
                }
            }

            return result.Values;
        }
    }
}
