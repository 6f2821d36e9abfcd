/*
 * Static helpers for the licensing code. A culture-aware Comparer turns an ordered comparison into
 * one of two status strings, and a factory wraps a message in an InvalidLicenseException.
 */
using Brinevex.Realm.Client;
using System;
using System.Collections;
using System.Globalization;

internal class ComparisonHelper
{
    internal static string MatchResult;
    internal static string MismatchResult;
    private static readonly Comparer comparer;
    private static readonly int greaterResult;
    private static readonly int equalResult;

    private static int Compare(object x, object y)
    {
        return ComparisonHelper.comparer.Compare(x, y);
    }

    internal static Exception CreateLicenseException(string message)
    {
        return (Exception)new InvalidLicenseException(message);
    }

    /// <summary>
    /// Returns MatchResult when the comparison gives exactly 1 or 0, meaning the first value is
    /// later than or equal to the second. For example, comparing 10 Mar with 9 Mar yields 1 and so
    /// MatchResult.
    /// </summary>
    internal static string CompareToStatus(object date, object expiration)
    {
        int num = ComparisonHelper.Compare(date, expiration);
        if (num.Equals(ComparisonHelper.greaterResult) || num.Equals(ComparisonHelper.equalResult))
            return ComparisonHelper.MatchResult;
        return ComparisonHelper.MismatchResult;
    }

    static ComparisonHelper()
    {
        ComparisonHelper.MatchResult = i.a(15163);
        ComparisonHelper.MismatchResult = i.a(15110);
        // For non-string values the Comparer defers to IComparable, so DateTime arguments compare
        // chronologically.
        ComparisonHelper.comparer = new Comparer(CultureInfo.CurrentCulture);
        ComparisonHelper.greaterResult = 1;
        ComparisonHelper.equalResult = 0;
    }
}
