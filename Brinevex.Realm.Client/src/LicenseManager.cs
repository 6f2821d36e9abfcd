/*
 * Keeps a licence read from an XML file beside the program, with a flag telling whether its
 * signature was verified. Load reads the file and needs SignatureValidator to return text that
 * parses as true; only then do AnyLicensedProductExists and TryGetProduct look at the products.
 * Save overwrites the file and clears the flag, so Load must run again before the new licence
 * counts.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Brinevex.Realm.Models;

namespace Brinevex.Realm.Client
{
    /// <summary>
    /// Keeps the store's licence file. Its products count only after Load has verified the
    /// signature; until then every product is unlicensed.
    /// </summary>
    public static class LicenseManager
    {
        private static License license;
        /// <summary>
        /// Set only by Load; Save and the start of every Load reset it, so a failed Load leaves
        /// every product unlicensed.
        /// </summary>
        private static bool isVerified;

        public static string LicenseFilePath { get; set; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Brinevex.license");

        public static bool LicenseExists => File.Exists(LicenseFilePath);

        /// <summary>
        /// The licence as the file holds it, verified or not; null when there is none.
        /// </summary>
        public static License License => license ?? (license = LicenseExists ? Read() : null);

        /// <summary>
        /// Only products with a LicenseType other than None count; while unverified this is false
        /// and the license field is never touched.
        /// </summary>
        public static bool AnyLicensedProductExists => isVerified && license.Data.Products.Any(x => x.LicenseType != LicenseType.None);

        public static void Load()
        {
            isVerified = false;

            if (!LicenseExists)
            {
                throw new MissingLicenseException($"No licence found at {LicenseFilePath}");
            }

            string verified;

            try
            {
                // The field is replaced before the check, so after a failed check License still
                // returns what the file held.
                license = Read();
                verified = new SignatureValidator().VerifyAndReturnValueAsString();
            }
            catch (Exception ex)
            {
                throw new InvalidLicenseException("The licence cannot be verified", ex);
            }

            // Text that is not a boolean, or that parses as false, leaves isVerified false and the
            // load fails.
            if (!bool.TryParse(verified, out isVerified) || !isVerified)
            {
                throw new InvalidLicenseException("The licence signature is not valid");
            }
        }

        public static void Save(License value)
        {
            using (var writer = new StreamWriter(LicenseFilePath, false))
            {
                new XmlSerializer(typeof(License)).Serialize(writer, value);
            }

            license = value;
            isVerified = false;
        }

        public static bool TryGetProduct(string productId, out LicensedProduct product)
        {
            product = isVerified
                ? license.Data.Products.FirstOrDefault(x => string.Equals(x.Id?.ToString(), productId, StringComparison.OrdinalIgnoreCase))
                : null;

            return product != null;
        }

        public static object GetProperty(object source, string propertyName)
        {
            return source?.GetType().GetProperty(propertyName)?.GetValue(source, null);
        }

        private static License Read()
        {
            using (var reader = new StreamReader(LicenseFilePath))
            {
                return (License)new XmlSerializer(typeof(License)).Deserialize(reader);
            }
        }
    }
}
