/*
 * Reads and writes the single company record together with its country. GetCompany runs a SELECT
 * joined to Country and capped at one row, and companyRowMapper turns that row into a Company.
 * Save writes every field with INSERT OR REPLACE under the fixed Id 1. Both methods go through the
 * base Repository's Get and Execute, so connection handling lives there.
 */
using Brinevex.Data.SQLite;
using Brinevex.Pos.Core.Models;
using Brinevex.Storage.Local.Data.RowMappers;

namespace Brinevex.Storage.Local.Data
{
    public class CompanyRepository : Repository
    {
        /// <summary>
        /// The INNER JOIN drops a company whose CountryId has no matching Country row, including a
        /// null CountryId, and GetCompany then finds no row. The country columns sit between
        /// CountrySubentity and TaxNumber, and companyRowMapper receives rows in exactly this
        /// layout, so adding or moving a column here has to be matched in the mapper. LIMIT 1 keeps
        /// only the first row if the table ever holds more than one.
        /// </summary>
        private static readonly string SELECT = @"  SELECT C.Id,
                                                           C.Name,
                                                           C.StreetName,
                                                           C.AdditionalStreetName,
                                                           C.BuildingNumber,
                                                           C.PlotIdentification,
                                                           C.CitySubdivisionName,
                                                           C.PostalCode,
                                                           C.City,
                                                           C.CountrySubentity,
                                                           CT.Id,
                                                           CT.Code,
                                                           CT.Name,
                                                           C.TaxNumber,
                                                           C.Email,
                                                           C.PhoneNumber,
                                                           C.Logo,
                                                           C.BankAccountNumber,
                                                           C.BankDetails
                                                      FROM Company C INNER JOIN Country CT ON CT.Id = C.CountryId LIMIT 1";

        /// <summary>
        /// Id is the literal 1 rather than a parameter, so every save targets the same row. INSERT
        /// OR REPLACE replaces the stored company when a row with Id 1 exists and creates it
        /// otherwise. The whole row is replaced, so no column keeps its stored value; every column
        /// takes what the Company object supplies.
        /// </summary>
        private static readonly string SAVE = @"INSERT OR REPLACE INTO Company (
                                                            Id,
                                                            Name,
                                                            PostalCode,
                                                            City,
                                                            CountryId,
                                                            TaxNumber,
                                                            Email,
                                                            PhoneNumber,
                                                            Logo,
                                                            BankAccountNumber,
                                                            BankDetails,
                                                            StreetName,
                                                            AdditionalStreetName,
                                                            BuildingNumber,
                                                            PlotIdentification,
                                                            CitySubdivisionName,
                                                            CountrySubentity
                                                          )
                                                            VALUES (
                                                            1,
                                                            :Name,
                                                            :PostalCode,
                                                            :City,
                                                            :CountryId,
                                                            :TaxNumber,
                                                            :Email,
                                                            :PhoneNumber,
                                                            :Logo,
                                                            :BankAccountNumber,
                                                            :BankDetails,
                                                            :StreetName,
                                                            :AdditionalStreetName,
                                                            :BuildingNumber,
                                                            :PlotIdentification,
                                                            :CitySubdivisionName,
                                                            :CountrySubentity
                                                          )";
        /// <summary>
        /// Static and shared by all instances; GetCompany passes it to base.Get to build the
        /// Company from the result row.
        /// </summary>
        private static readonly CompanyRowMapper companyRowMapper = new CompanyRowMapper();

        /// <summary>
        /// Returns the company that companyRowMapper builds from the first joined row.
        /// </summary>
        public Company GetCompany()
        {
            return base.Get<Company>(SELECT, companyRowMapper);
        }

        public void Save(Company company)
        {
            // Parameters are matched to the :Name placeholders by name, so their order here need
            // not follow the column list in SAVE. Through the ?. operator, a null Country gives a
            // null CountryId, and a null BankAccount gives null for both BankAccountNumber and
            // BankDetails. A company saved with a null CountryId no longer matches the INNER JOIN
            // in SELECT.
            base.Execute(SAVE,
                    new SQLiteQueryParameter("Name", company.Name),
                    new SQLiteQueryParameter("PostalCode", company.PostalCode),
                    new SQLiteQueryParameter("City", company.City),
                    new SQLiteQueryParameter("CountryId", company.Country?.Id),
                    new SQLiteQueryParameter("TaxNumber", company.TaxNumber),
                    new SQLiteQueryParameter("Email", company.Email),
                    new SQLiteQueryParameter("PhoneNumber", company.PhoneNumber),
                    new SQLiteQueryParameter("Logo", company.Logo),
                    new SQLiteQueryParameter("BankAccountNumber", company.BankAccount?.Number),
                    new SQLiteQueryParameter("BankDetails", company.BankAccount?.BankDetails),
                    new SQLiteQueryParameter("StreetName", company.StreetName),
                    new SQLiteQueryParameter("AdditionalStreetName", company.AdditionalStreetName),
                    new SQLiteQueryParameter("BuildingNumber", company.BuildingNumber),
                    new SQLiteQueryParameter("PlotIdentification", company.PlotIdentification),
                    new SQLiteQueryParameter("CitySubdivisionName", company.CitySubdivisionName),
                    new SQLiteQueryParameter("CountrySubentity", company.CountrySubentity));
        }
    }
}
