namespace Brinevex.Pos.Core.Models
{
    /// <summary>
    /// Name, tax number, address and contact of a company or a customer.
    /// </summary>
    public abstract class LegalEntity
    {
        private const string DEFAULT_ADDRESS_LINE_PATTERN = "%STREET_NAME% %BUILDING_NUMBER%, %POSTAL_CODE% %CITY%";

        public string Name { get; set; }

        public string TaxNumber { get; set; }

        public string StreetName { get; set; }

        public string AdditionalStreetName { get; set; }

        public string BuildingNumber { get; set; }

        public string PlotIdentification { get; set; }

        public string CitySubdivisionName { get; set; }

        public string PostalCode { get; set; }

        public string City { get; set; }

        public string CountrySubentity { get; set; }

        public Country Country { get; set; }

        public string Email { get; set; }

        public string PhoneNumber { get; set; }

        /// <summary>
        /// The address on one line, e.g. "Main Street 5, 1000 Town".
        /// </summary>
        public string AddressLine => GetAddressFromPattern(DEFAULT_ADDRESS_LINE_PATTERN).Trim(' ', ',');

        /// <summary>
        /// Same as AddressLine.
        /// </summary>
        public string FullAddress => AddressLine;

        /// <summary>
        /// Replaces the placeholders of the pattern, such as %STREET_NAME% or %CITY%, with the
        /// address parts; a missing part gives an empty text. A null pattern gives null.
        /// </summary>
        public string GetAddressFromPattern(string pattern)
        {
            return pattern?
                .Replace("%ADDITIONAL_STREET_NAME%", AdditionalStreetName)
                .Replace("%STREET_NAME%", StreetName)
                .Replace("%BUILDING_NUMBER%", BuildingNumber)
                .Replace("%PLOT_IDENTIFICATION%", PlotIdentification)
                .Replace("%CITY_SUBDIVISION_NAME%", CitySubdivisionName)
                .Replace("%POSTAL_CODE%", PostalCode)
                .Replace("%CITY%", City)
                .Replace("%COUNTRY_SUBENTITY%", CountrySubentity)
                .Replace("%COUNTRY%", Country?.Name);
        }

        public override string ToString()
        {
            return Name ?? base.ToString();
        }
    }
}
