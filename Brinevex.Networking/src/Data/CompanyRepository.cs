/*
 * Keeps one company record. GetCompany reads the first company row joined to its country and maps
 * it with a single shared CompanyRowMapper. Save first tries to update the row whose Id is 1 and
 * inserts only when that update reports zero. It passes one parameter array to both statements, so
 * the sixteen columns named in INSERT and UPDATE must each have a parameter.
 */
namespace Brinevex.Networking.Data
{
    using Brinevex.Data;
    using Brinevex.Networking.Data.RowMappers;
    using Brinevex.Pos.Core.Models;

    public class CompanyRepository : Repository
    {
        /// <summary>
        /// TOP 1 limits the read to one company even if more rows exist. Because the join is INNER,
        /// a company whose CountryId is null or has no matching Country row is not returned at all.
        /// For example, a company saved without a Country stores a null CountryId and cannot be
        /// read back here. Id and Name come from both tables, with the country columns placed
        /// between CountrySubentity and TaxNumber.
        /// </summary>
        private static readonly string SELECT = @"SELECT TOP 1 C.Id,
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
                                                 FROM Company C INNER JOIN Country CT ON CT.Id = C.CountryId";
        /// <summary>
        /// No Id is supplied, so the database assigns the new row's Id. Later saves reach this row
        /// only through the fixed Id=1 filter in UPDATE.
        /// </summary>
        private static readonly string INSERT = @"INSERT INTO [Company]
                                                           ([Name]
                                                           ,[PostalCode]
                                                           ,[City]
                                                           ,[CountryId]
                                                           ,[TaxNumber]
                                                           ,[Email]
                                                           ,[PhoneNumber]
                                                           ,[Logo]
                                                           ,[BankAccountNumber]
                                                           ,[BankDetails]
                                                           ,[StreetName]
                                                           ,[AdditionalStreetName]
                                                           ,[BuildingNumber]
                                                           ,[PlotIdentification]
                                                           ,[CitySubdivisionName]
                                                           ,[CountrySubentity])
                                                     VALUES
                                                          (@Name,
                                                           @PostalCode,
                                                           @City,
                                                           @CountryId,
                                                           @TaxNumber,
                                                           @Email,
                                                           @PhoneNumber,
                                                           @Logo,
                                                           @BankAccountNumber,
                                                           @BankDetails,
                                                           @StreetName,
                                                           @AdditionalStreetName,
                                                           @BuildingNumber,
                                                           @PlotIdentification,
                                                           @CitySubdivisionName,
                                                           @CountrySubentity)";
        /// <summary>
        /// Only the row with Id 1 is touched, and no Id comes from the Company passed to Save, so
        /// its own Id has no effect on which row changes.
        /// </summary>
        private static readonly string UPDATE = @"  UPDATE [Company]
                                                       SET [Name] = @Name
                                                          ,[PostalCode] = @PostalCode
                                                          ,[City] = @City
                                                          ,[CountryId] = @CountryId
                                                          ,[TaxNumber] = @TaxNumber
                                                          ,[Email] = @Email
                                                          ,[PhoneNumber] = @PhoneNumber
                                                          ,[Logo] = @Logo
                                                          ,[BankAccountNumber] = @BankAccountNumber
                                                          ,[BankDetails] = @BankDetails
                                                          ,[StreetName] = @StreetName
                                                          ,[AdditionalStreetName] = @AdditionalStreetName
                                                          ,[BuildingNumber] = @BuildingNumber
                                                          ,[PlotIdentification] = @PlotIdentification
                                                          ,[CitySubdivisionName] = @CitySubdivisionName
                                                          ,[CountrySubentity] = @CountrySubentity
                                                    WHERE Id=1";

        /// <summary>
        /// One mapper instance is shared by every CompanyRepository, because the field is static.
        /// </summary>
        private static readonly CompanyRowMapper companyRowMapper = new CompanyRowMapper();

        public Company GetCompany()
        {
            return Get(SELECT, companyRowMapper);
        }

        /// <summary>
        /// Acts as an upsert. On an empty table the update reports 0, so the insert runs. On the
        /// next save the update matches row 1 and no insert follows.
        /// </summary>
        public void Save(Company company)
        {
            // Country?.Id, BankAccount?.Number and BankAccount?.BankDetails pass null when the
            // Country or BankAccount object is missing instead of throwing. Logo alone goes
            // through ImageQueryParameter.
            QueryParameter[] queryParameters = new[] {
                new QueryParameter("Name", company.Name),
                new QueryParameter("PostalCode", company.PostalCode),
                new QueryParameter("City", company.City),
                new QueryParameter("CountryId", company.Country?.Id),
                new QueryParameter("TaxNumber", company.TaxNumber),
                new QueryParameter("Email", company.Email),
                new QueryParameter("PhoneNumber", company.PhoneNumber),
                new ImageQueryParameter("Logo", company.Logo),
                new QueryParameter("BankAccountNumber", company.BankAccount?.Number),
                new QueryParameter("BankDetails", company.BankAccount?.BankDetails),
                new QueryParameter("StreetName", company.StreetName),
                new QueryParameter("AdditionalStreetName", company.AdditionalStreetName),
                new QueryParameter("BuildingNumber", company.BuildingNumber),
                new QueryParameter("PlotIdentification", company.PlotIdentification),
                new QueryParameter("CitySubdivisionName", company.CitySubdivisionName),
                new QueryParameter("CountrySubentity", company.CountrySubentity)
            };

            // The result is compared with 0 to detect that no row with Id 1 matched. Any other
            // value means the existing record was overwritten and nothing more is written.
            var result = Execute(UPDATE, queryParameters);

            if (result == 0)
            {
                // The same parameter array is reused, because the insert names the same parameters
                // as the update.
                Execute(INSERT, queryParameters);
            }
        }
    }
}
