/*
 * Folds every row of a tax query into a single TaxReport. Amounts in column 5 are summed per tax
 * id into TaxAmount entries and also into TotalTax. The total in column 6 is counted once per
 * distinct column 0 id, however many tax rows share that id.
 */
using Brinevex.Data.SQLite;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Core.Models.Reporting;
using System.Collections.Generic;
using System.Data;

namespace Brinevex.Storage.Local.Data.RowMappers.Reporting
{
    public class TaxReportExtractor : IDataExtractor<TaxReport>
    {
        public IEnumerable<TaxReport> Extract(IDataReader reader)
        {
            // Maps a tax id to the entry already added to report.TaxAmounts, so later rows add to
            // that same object.
            var taxDictionary = new Dictionary<object, TaxAmount>();
            // Acts as a set of ids already counted toward Total; only its keys matter.
            var totalsDictionary = new Dictionary<object, object>();

            TaxReport report = new TaxReport();

            while (reader.Read())
            {
                var id = reader.GetValue(0);

                // Rows with a DB null tax id add no tax but still count toward Total below.
                if (!reader.IsDBNull(1))
                {
                    var taxId = reader.GetValue(1);

                    TaxAmount tax;

                    if (!taxDictionary.ContainsKey(taxId))
                    {
                        tax = new TaxAmount()
                        {
                            Tax = new Tax()
                            {
                                Id = taxId,
                                Name = reader.GetString(2),
                                Rate = reader.GetDecimal(3),
                                IsFixed = reader.GetBoolean(4)
                            }
                        };

                        taxDictionary.Add(taxId, tax);
                        report.TaxAmounts.Add(tax);
                    }
                    else
                    {
                        tax = taxDictionary[taxId];
                    }

                    var value = reader.GetDecimal(5);

                    tax.Value += value;

                    report.TotalTax += value;
                }

                // Total
                if (!totalsDictionary.ContainsKey(id))
                {
                    totalsDictionary.Add(id, null);

                    // Example: rows (A, tax1, 5, 100) and (A, tax2, 3, 100) give Total 100, not
                    // 200, and TotalTax 8.
                    report.Total += reader.GetDecimal(6);
                }
            }

            // Always returns a one-element sequence. With no rows, the report holds only what its
            // constructor set.
            return new[] { report as TaxReport };
        }
    }
}
