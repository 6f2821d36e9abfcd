/*
 * Verifies the current license by hashing the UTF-16 bytes of its Data XML with SHA-1 and checking
 * that hash against the base64 Signature property using the RSA public key in the resources,
 * returning "True" or "False".
 */
using System;
using System.Text;
using Brinevex.Realm.Client.Properties;
using System.Security.Cryptography;
using Brinevex.Realm.Models;

namespace Brinevex.Realm.Client
{
    internal class SignatureValidator
    {
        private static readonly string signaturePropertyName = "Signature";
        private static readonly string dataPropertyName = "Data";

        private static readonly string SHA1 = "SHA1";

        private string signature;
        private string dataXml;

        private byte[] dataBytes;
        private byte[] signatureBytes;
        private byte[] hashdata;

        internal string VerifyAndReturnValueAsString()
        {
            // Get signature(Data) to verify
            this.signature = LicenseManager.GetProperty(LicenseManager.License, signaturePropertyName) as string;
            this.dataXml = LicenseExtension.ToXml(LicenseManager.GetProperty(LicenseManager.License, dataPropertyName) as LicenseData);

            // A null or non-base64 signature throws here instead of producing "False".
            this.signatureBytes = Convert.FromBase64String(this.signature);

            this.dataBytes = Encoding.Unicode.GetBytes(this.dataXml);

            this.hashdata = new SHA1Managed().ComputeHash(this.dataBytes);

            var rsa = new RSACryptoServiceProvider();
            rsa.FromXmlString(Resources.PublicKey);

            // A signature that does not match returns false rather than throwing.
            bool validate = rsa.VerifyHash(this.hashdata, SHA1, signatureBytes);

            return validate.ToString();
        }
    }
}
