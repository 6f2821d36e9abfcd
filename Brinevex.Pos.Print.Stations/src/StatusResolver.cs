/*
 * Maps a culture-aware comparison of two values onto the OK and Error strings that LicenseChecker
 * checks.
 */
using System;
using System.Collections;
using System.Globalization;
using Brinevex.Realm.Client;

internal class StatusResolver
{
	internal static string OkStatus = "OK";

	internal static string ErrorStatus = "Error";

	private static readonly Comparer comparer = new Comparer(CultureInfo.CurrentCulture);

	private static readonly int GreaterThanDate = 1;

	private static readonly int EqualsDate = 0;

	private static int Compare(object x, object y)
	{
		return comparer.Compare(x, y);
	}

	internal static Exception CreateLicenseException(string productName)
	{
		return new InvalidLicenseException(productName);
	}

	/// <summary>
	/// OK when the first argument is greater than or equal to the second; DateTime comparisons
	/// yield -1, 0 or 1, so only -1 gives Error.
	/// </summary>
	internal static string CompareStatus(object expirationDate, object productExpirationDate)
	{
		var comparisonResut = Compare(expirationDate, productExpirationDate);

		if (comparisonResut.Equals(GreaterThanDate) || comparisonResut.Equals(EqualsDate))
		{
			return OkStatus;
		}
		else
		{
			return ErrorStatus;
		}
	}
}
