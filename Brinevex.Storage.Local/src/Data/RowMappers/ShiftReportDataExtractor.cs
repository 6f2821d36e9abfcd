/*
 * Groups payment rows by the user id in column 0 into one ShiftReport per user, each with its own
 * list of payments.
 */
using Brinevex.Data.SQLite;
using Brinevex.Pos.Core.Models;
using System.Collections.Generic;
using System.Data;

namespace Brinevex.Storage.Local.Data.RowMappers
{
    public class ShiftReportDataExtractor : IDataExtractor<ShiftReport>
    {
        public IEnumerable<ShiftReport> Extract(IDataReader reader)
        {
            var dictionary = new Dictionary<object, ShiftReport>();

            while (reader.Read())
            {
                var id = reader.GetValue(0);

                ShiftReport report;

                // Rows for one user need not be adjacent. The first row seen for an id supplies
                // the user's names.
                if (dictionary.ContainsKey(id))
                {
                    report = dictionary[id];
                }
                else
                {
                    report = new ShiftReport();

                    report.User = new User()
                    {
                        Id = id,
                        FirstName = reader.GetNullableString(1),
                        LastName = reader.GetNullableString(2),
                    };

                    report.Payments = new List<Payment>();

                    dictionary.Add(id, report);
                }

                // Every row adds a separate Payment, even when the payment type repeats, so
                // amounts are not merged per type here.
                report.Payments.Add(new Payment(new PaymentType(reader.GetValue(3), reader.GetNullableString(4)), reader.GetDecimal(5)));
            }

            // A reader with no rows gives an empty sequence.
            return dictionary.Values;
            
        }
    }
}
