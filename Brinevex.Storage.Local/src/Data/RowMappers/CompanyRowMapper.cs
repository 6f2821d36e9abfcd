/*
 * Builds a Company from one reader row in a fixed column order, and nests a Country and a
 * BankAccount read from the same row.
 */
using Brinevex.Data.SQLite;
using Brinevex.Pos.Core.Models;
using System.Data.SQLite;
using System.Text;

namespace Brinevex.Storage.Local.Data.RowMappers
{
    public class CompanyRowMapper : IRowMapper<Company>
    {
        public Company Map(SQLiteDataReader record)
        {
            // Country and BankAccount are always created, even when all their columns are null, so
            // callers get empty objects rather than null. Name (1) and the country name (12) are
            // read with GetString rather than GetNullableString, so those columns are expected to
            // hold text. Logo is the raw blob bytes, or null.
            return new Company
            {
                Id = record.GetValue(0),
                Name = record.GetString(1),
                StreetName = record.GetNullableString(2),
                AdditionalStreetName = record.GetNullableString(3),
                BuildingNumber = record.GetNullableString(4),
                PlotIdentification = record.GetNullableString(5),
                CitySubdivisionName = record.GetNullableString(6),
                PostalCode = record.GetNullableString(7),
                City = record.GetNullableString(8),
                CountrySubentity = record.GetNullableString(9),
                Country = new Country
                {
                    Id = record.GetValue(10),
                    Code = record.GetNullableString(11),
                    Name = record.GetString(12)
                },
                TaxNumber = record.GetNullableString(13),
                Email = record.GetNullableString(14),
                PhoneNumber = record.GetNullableString(15),
                Logo = record.IsDBNull(16) ? null : record[16] as byte[],
                BankAccount = new BankAccount()
                {
                    Number = record.GetNullableString(17),
                    BankDetails = record.GetNullableString(18)
                }
            };
        }
    }
}
