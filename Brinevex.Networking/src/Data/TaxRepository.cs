/*
 * Reads and writes Tax rows. Reads go through the base class's GetEntities and GetEntity with the
 * column list in SELECT. Inserts delegate to TaxRateHelper's Insert extension. Updates overwrite
 * every editable column of the row matching the tax's Id.
 */
using Brinevex.Data;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace Brinevex.Networking.Data
{
    public class TaxRepository : EntityRepository<Tax>
    {
        #region Static members

        private static readonly string SELECT = "SELECT Id, Name, Rate, Code, IsFixed, IsTaxOnTotal, IsEnabled FROM Tax";
        /// <summary>
        /// Built from SELECT, which is already set because static fields initialize in declaration
        /// order.
        /// </summary>
        private static readonly string SELECT_VAT_RATE_BY_ID = SELECT + " WHERE Id=@Id";
        private static readonly string UPDATE = "UPDATE Tax SET Code=@Code, Name=@Name, Rate=@Rate, IsFixed=@IsFixed, IsTaxOnTotal=@IsTaxOnTotal, IsEnabled=@IsEnabled WHERE Id=@Id";

        #endregion

        public override IEnumerable<Tax> All()
        {
            return GetEntities<Tax>(SELECT);
        }

        public override bool Insert(Tax tax)
        {
            using (var connector = new Connector())
            {
                // Opens a dedicated connection, begins a transaction on it, and hands that
                // transaction and a new Connector to the helper. The transaction is committed once
                // the helper returns, and the helper's success flag is the result. If the helper
                // throws, the SqlTransaction is disposed without a commit and so is rolled back.
                using (var connection = new SqlConnection(Connector.ConnectionString))
                {
                    connection.Open();

                    using (var transaction = connection.BeginTransaction())
                    {
                        var result = tax.Insert(connector, transaction);

                        transaction.Commit();

                        return result;
                    }
                }
            }
        }

        public void Update(Tax rate)
        {
            // Every column is overwritten from the tax object. An Id that matches no row changes
            // nothing and raises no error here.
            Execute(UPDATE, new QueryParameter("Id", rate.Id),
                            new QueryParameter("Code", rate.Code),
                            new QueryParameter("Name", rate.Name),
                            new QueryParameter("Rate", rate.Rate),
                            new QueryParameter("IsFixed", rate.IsFixed),
                            new QueryParameter("IsTaxOnTotal", rate.IsTaxOnTotal),
                            new QueryParameter("IsEnabled", rate.IsEnabled));
        }

        public override Tax GetById(object id)
        {
            return GetEntity<Tax>(SELECT_VAT_RATE_BY_ID, QueryParameter.Single("Id", id));
        }
    }
}
