using System;

internal partial class LicenseChecker
{
    /// <summary>
    /// OK while today's UTC date is within the licence's grace days after its expiration date.
    /// </summary>
    private static string i()
    {
        return StatusResolver.CompareStatus(((DateTime)GetProductData(LicenseExpirationDate)).AddDays((int)GetProductData(LicenseEndGracePeriodDays)), DateTime.UtcNow.Date);
    }

    /// <summary>
    /// OK while today's UTC date is within the warning days after the expiration date.
    /// </summary>
    private static string k()
    {
        return StatusResolver.CompareStatus(((DateTime)GetProductData(LicenseExpirationDate)).AddDays(WarningPeriodDays), DateTime.UtcNow.Date);
    }
}
