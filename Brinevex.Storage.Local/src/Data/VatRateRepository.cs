/*
 * Reads, inserts and updates VAT rates in the local SQLite data file. Reads open a Connector on
 * DataFile and map columns onto VATRate by name, which is why Id is aliased to Uid. Updates go
 * through the inherited Execute with named parameters. Inserts are handed to TaxRateHelper
 * together with an opened connection.
 */
using Brinevex.Data.SQLite;
using Brinevex.Pos.Core.Models;
using System.Collections.Generic;
using System.Data.SQLite;

namespace Brinevex.Storage.Local.Data
{
    public class VATRateRepository : DataRepository<VATRate>
    {
        static readonly string SELECT_ALL = "SELECT Id AS Uid, Name, Rate, Code FROM VATRate";
        static readonly string SELECT_VAT_RATE_BY_ID = "SELECT Id AS Uid, Name, Rate, Code FROM VATRate WHERE Id=:Id";
        static readonly string UPDATE = "UPDATE VATRate SET Code=:Code, Name=:Name, Rate=:Rate WHERE Id=:Id";

        public override IEnumerable<VATRate> All()
        {
            using (var db = new Connector(DataFile))
            {
                return db.Select<VATRate>(SELECT_ALL);
            }
        }

        public override bool Insert(VATRate rate)
        {
            using (var db = new Connector(DataFile))
            {
                using (var connection = db.GetConnection())
                {
                    // The helper receives an already open connection, and both the connection and
                    // the Connector are disposed once it returns.
                    connection.Open();

                    return TaxRateHelper.Insert(rate, db, connection);
                }
            }
        }

        public void Update(VATRate rate)
        {
            // The method returns nothing, so an Id matching no row goes unreported here.
            Execute(UPDATE, new[] {
                new SQLiteQueryParameter("Id", rate.Uid),
                new SQLiteQueryParameter("Code", rate.Code),
                new SQLiteQueryParameter("Name", rate.Name),
                new SQLiteQueryParameter("Rate", rate.Rate)
            });
        }

        public override VATRate GetById(object id)
        {
            using (var db = new Connector(DataFile))
            {
                return db.SelectEntity<VATRate>(SELECT_VAT_RATE_BY_ID,
                    SQLiteQueryParameter.Single("Id", id));
            }
        }
    }
}
