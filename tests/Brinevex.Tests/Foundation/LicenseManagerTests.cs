/*
 * Checks LicenseManager's answers for a licence path with no file, and then for a file saved with
 * a signature that Load can't verify. Each run points the static LicenseFilePath at a new temp
 * path.
 */
using System;
using System.IO;
using Brinevex.Realm.Client;
using Brinevex.Realm.Models;
using Xunit;

namespace Brinevex.Tests.Foundation
{
    /// <summary>
    /// LicenseFilePath is static, so tests that set it share one collection and don't run in
    /// parallel.
    /// </summary>
    [Collection("Licence file")]
    public class LicenseManagerTests
    {
        [Fact]
        public void AnswersNotLicensedWithoutALicenceAndWithAnUnverifiedOne()
        {
            var productId = Guid.NewGuid();
            LicenseManager.LicenseFilePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".license");

            Assert.False(LicenseManager.LicenseExists);
            // With no file, Load throws MissingLicenseException while TryGetProduct just answers
            // false.
            Assert.Throws<MissingLicenseException>(() => LicenseManager.Load());
            Assert.False(LicenseManager.TryGetProduct(productId.ToString(), out _));

            var data = new LicenseData { StoreId = Guid.NewGuid() };
            data.Products.Add(new LicensedProduct { Id = productId, LicenseType = LicenseType.Permanent });
            LicenseManager.Save(new License { Data = data, Signature = Convert.ToBase64String(new byte[128]) });

            Assert.True(LicenseManager.LicenseExists);
            // Once saved, the file exists but Load throws InvalidLicenseException, and the lookups
            // below treat it as no licence: false, a null product, no licensed product.
            Assert.Throws<InvalidLicenseException>(() => LicenseManager.Load());
            Assert.False(LicenseManager.TryGetProduct(productId.ToString(), out LicensedProduct product));
            Assert.Null(product);
            Assert.False(LicenseManager.AnyLicensedProductExists);
        }
    }
}
