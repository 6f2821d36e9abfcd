using Brinevex.Data;
using Brinevex.Pos.Core.Models;
using System.Collections.Generic;
using System.Data;

namespace Brinevex.Networking.Data.RowMappers
{
    /// <summary>
    /// Represents shift report data extractor. Used to extract payments grouped by user from flat collection.
    /// </summary>
    public class ShiftReportDataExtractor : IDataExtractor<ShiftReport>
    {
        /// <summary>
        /// Extracts shift report data.
        /// </summary>
        /// <param name="reader">Reader</param>
        public IEnumerable<ShiftReport> Extract(IDataReader reader)
        {
            // The rows are flat, one per user and payment type. Keyed by user id, they group into
            // one report per user with all of that user's payments.
            var data = new Dictionary<object, ShiftReport>();

            while (reader.Read())
            {
                var id = reader.GetValue(0);

                ShiftReport shiftReport;

                if (data.ContainsKey(id))
                {
                    shiftReport = data[id];
                }
                else
                {
                    // The user is built from the first row seen for the id; names on later rows
                    // are ignored.
                    shiftReport = new ShiftReport();

                    // Create user from spare parameters.
                    shiftReport.User = new User
                    {
                        Id = id,
                        FirstName = reader.GetNullableString(1),
                        LastName = reader.GetNullableString(2)
                    };

                    shiftReport.Payments = new List<Payment>();

                    data.Add(id, shiftReport);
                }

                // Each row adds one payment. Rows repeating the same payment type for a user are
                // not merged.
                shiftReport.Payments.Add(new Payment(new PaymentType(reader.GetValue(3), reader.GetNullableString(4)), reader.ToDecimal(5)));
            }

            return data.Values;
        }
    }
}
