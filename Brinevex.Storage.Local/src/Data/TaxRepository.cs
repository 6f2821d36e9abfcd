/*
 * Stores and reads Tax rows in SQLite on top of DataRepository. All, GetById and Insert each open
 * their own Connector on DataFile, while Update goes through the base Execute with named
 * parameters.
 */
using System.Collections.Generic;

using Brinevex.Data.SQLite;

using System.Data.SQLite;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Core;
using System.Linq;

namespace Brinevex.Storage.Local.Data
{
    public class TaxRepository : DataRepository<Tax>
    {
        public override IEnumerable<Tax> All()
        {
            using (var connector = new Connector(DataFile))
            {
                return connector.Select<Tax>(SELECT_ALL);
            }
        }

        /// <summary>
        /// Opens a connection explicitly, hands both the connector and the connection to
        /// TaxRateHelper.Insert, and returns its result unchanged.
        /// </summary>
        public override bool Insert(Tax rate)
        {
            using (var connector = new Connector(DataFile))
            {
                using (var connection = connector.GetConnection())
                {
                    connection.Open();

                    return TaxRateHelper.Insert(rate, connector, connection);
                }
            }
        }

        /// <summary>
        /// Binds all seven values by name to the matching :Name placeholders in UPDATE. Nothing is
        /// returned, so no row count reaches the caller.
        /// </summary>
        public void Update(Tax tax)
        {
            Execute(UPDATE, new[]
            {
                new SQLiteQueryParameter("Id", tax.Id),
                new SQLiteQueryParameter("Code", tax.Code),
                new SQLiteQueryParameter("Name", tax.Name),
                new SQLiteQueryParameter("Rate", tax.Rate),
                new SQLiteQueryParameter("IsFixed", tax.IsFixed),
                new SQLiteQueryParameter("IsTaxOnTotal", tax.IsTaxOnTotal),
			    new SQLiteQueryParameter("IsEnabled", tax.IsEnabled)
            });
        }

        public override Tax GetById(object id)
        {
            using (var connector = new Connector(DataFile))
            {
                return connector.SelectEntity<Tax>(SELECT_TAX_BY_ID, SQLiteQueryParameter.Single("Id", id));
            }
        }

        /// <summary>
        /// The column order here is what readers of All and GetById receive. SELECT_TAX_BY_ID is
        /// built from this string, so this field must stay declared first: static initializers run
        /// in textual order, and a SELECT_ALL declared later would still be null when
        /// SELECT_TAX_BY_ID is built.
        /// </summary>
        static readonly string SELECT_ALL = $"SELECT {nameof(Tax.Id)}, {nameof(Tax.Name)}, {nameof(Tax.Rate)}, {nameof(Tax.Code)}, {nameof(Tax.IsFixed)}, {nameof(Tax.IsTaxOnTotal)}, {nameof(Tax.IsEnabled)} FROM Tax";
        static readonly string SELECT_TAX_BY_ID = $"{SELECT_ALL} WHERE Id=:{nameof(Tax.Id)}";
        static readonly string UPDATE = $"UPDATE Tax SET Code=:{nameof(Tax.Code)}, Name=:{nameof(Tax.Name)}, Rate=:{nameof(Tax.Rate)}, IsFixed=:{nameof(Tax.IsFixed)}, IsTaxOnTotal=:{nameof(Tax.IsTaxOnTotal)}, IsEnabled=:{nameof(Tax.IsEnabled)} WHERE Id=:{nameof(Tax.Id)}";
    }
}
