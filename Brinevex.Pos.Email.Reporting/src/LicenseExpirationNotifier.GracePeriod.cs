using System;

internal partial class LicenseExpirationNotifier
{
    /// <summary>
    /// A non-trial licence past its expiry still counts while today's UTC date is within the
    /// product's own grace days after it; without grace days it doesn't.
    /// </summary>
    private static string j()
    {
        if (!HasGracePeriod())
            return ComparisonHelper.MismatchResult;
        DateTime graceEnd = ((DateTime)GetProductProperty(expirationPropertyName)).AddDays((double)(int)GetProductProperty(gracePeriodPropertyName));
        return ComparisonHelper.CompareToStatus((object)graceEnd, (object)DateTime.UtcNow.Date);
    }

    /// <summary>
    /// A trial licence past its expiry still counts for the fixed grace period after it; any other
    /// licence doesn't.
    /// </summary>
    private static string k()
    {
        if (IsNotTrial())
            return ComparisonHelper.MismatchResult;
        DateTime graceEnd = ((DateTime)GetProductProperty(expirationPropertyName)).AddDays((double)gracePeriodDays);
        return ComparisonHelper.CompareToStatus((object)graceEnd, (object)DateTime.UtcNow.Date);
    }
}
