/*
 * Inserts a Tax row through an extension method and copies the generated key, read back with
 * OUTPUT INSERTED.[Id], onto the tax.
 */
using Brinevex.Data;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using System.Data.SqlClient;

namespace Brinevex.Networking.Data
{
    internal static class TaxRateHelper
    {
        #region static memebers

        private static readonly string INSERT = "INSERT INTO Tax (Code, Name, Rate, IsFixed, IsTaxOnTotal, IsEnabled) OUTPUT INSERTED.[Id] VALUES (@Code, @Name, @Rate, @IsFixed, @IsTaxOnTotal, @IsEnabled)";

        #endregion

        internal static bool Insert(this Tax tax, Connector connector, SqlTransaction transaction)
        {
            var result = connector.SelectValue<int>(INSERT, new[] { new QueryParameter("Code", tax.Code),
                new QueryParameter("Name", tax.Name),
                new QueryParameter("Rate", tax.Rate),
                new QueryParameter("IsFixed", tax.IsFixed),
                new QueryParameter("IsTaxOnTotal", tax.IsTaxOnTotal),
                new QueryParameter("IsEnabled", tax.IsEnabled) });

            // Id is assigned even when the result is zero or less. The return value alone reports
            // whether a positive key came back.
            tax.Id = result;

            return result > 0;
        }
    }
}
