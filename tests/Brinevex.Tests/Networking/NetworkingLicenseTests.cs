/*
 * Exercises the Pro licence manager's check against three states: a licence path with no file, an
 * expired trial already held in the cache, and a reset cache. The test changes the shared licence
 * path and the static cache, and restores both in finally. The "Licence file" collection keeps it
 * from running in parallel with other tests in that collection.
 */
using System;
using System.IO;
using System.Reflection;
using Brinevex.Realm.Client;
using Brinevex.Realm.Models;
using Xunit;
using ProLicenseManager = Brinevex.Networking.LicenseManager;
using RealmLicenseManager = Brinevex.Realm.Client.LicenseManager;

namespace Brinevex.Tests.Networking
{
    [Collection("Licence file")]
    public class NetworkingLicenseTests
    {
        [Fact]
        public void ProRefusesWithoutALicenceAndKeepsItsAnswerUntilTheLicenceChanges()
        {
            var previous = RealmLicenseManager.LicenseFilePath;
            // The private static cache is reached by reflection, so an expired licence can be
            // placed there without writing a file.
            var cache = typeof(ProLicenseManager).GetField("_currentLicense", BindingFlags.NonPublic | BindingFlags.Static);
            var ran = false;
            // A new GUID name in the temp folder gives a path with no file behind it.
            RealmLicenseManager.LicenseFilePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".license");

            try
            {
                Assert.Throws<MissingLicenseException>(() => ProLicenseManager.Validate(() => ran = true));

                // A trial that ended a month ago, held from an earlier load: it is answered from
                // the cache without reading the licence file, and it is refused.
                cache.SetValue(null, new LicensedProduct { LicenseType = LicenseType.Trial, ValidUntil = DateTime.UtcNow.Date.AddDays(-30) });
                Assert.Throws<InvalidLicenseException>(() => ProLicenseManager.Validate(() => ran = true));

                // Reset is expected to drop the cached licence, so the next check looks for the
                // file again and finds none.
                new ProLicenseManager().Reset();

                Assert.Throws<MissingLicenseException>(() => ProLicenseManager.Validate(() => ran = true));
                // The callback passed to Validate must not have run for any of the three refused
                // checks.
                Assert.False(ran);
            }
            finally
            {
                new ProLicenseManager().Reset();
                RealmLicenseManager.LicenseFilePath = previous;
            }
        }
    }
}
