/*
 * Sums a tax report from rows that each pair a document with one of its taxes. Tax values
 * accumulate per tax id into TaxAmount entries, in the order taxes first appear, while each
 * document's total is added only once. A single TaxReport is returned.
 */
using Brinevex.Data;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Core.Models.Reporting;
using System.Collections.Generic;
using System.Data;

namespace Brinevex.Networking.Data.RowMappers.Reporting
{
    /// <summary>
    /// Represents tax report row mapper.
    /// </summary>
    public class TaxReportExtractor : IDataExtractor<TaxReport>
    {
        /// <summary>
        /// Extracts tax report data.
        /// </summary>
        /// <param name="reader">Reader</param>
        public IEnumerable<TaxReport> Extract(IDataReader reader)
        {
            var data = new Dictionary<object, TaxAmount>();
            var totalObjects = new Dictionary<object, object>();

            var taxReport = new TaxReport();

            while(reader.Read())
            {
                var documentId = reader.GetValue(0);

                // A document row without a tax id still counts toward Total below, but adds
                // nothing to any tax.
                if(!reader.IsDBNull(1))
                {
                    var taxId = reader.GetValue(1);

                    TaxAmount tax;

                    if (!data.ContainsKey(taxId))
                    {
                        tax = new TaxAmount
                        {
                            Tax = new Tax
                            {
                                Id = taxId,
                                Name = reader.GetString(2),
                                Rate = reader.ToDecimal(3),
                                IsFixed = reader.GetBoolean(4)
                            }
                        };

                        data.Add(taxId, tax);
                        taxReport.TaxAmounts.Add(tax);
                    }
                    else
                    {
                        tax = data[taxId];
                    }

                    var taxValue = reader.ToDecimal(5);

                    tax.Value += taxValue;

                    taxReport.TotalTax += taxValue;
                }

                // The document total repeats on every tax row of that document, so only its first
                // row adds it. Example: document A with two rows carrying tax values 2 and 3 and
                // total 100 on both gives TotalTax 5 and Total 100.
                if(!totalObjects.ContainsKey(documentId))
                {
                    totalObjects.Add(documentId, null);

                    taxReport.Total += reader.ToDecimal(6);
                }
            }

            return new[] { taxReport };
        }
    }
}
