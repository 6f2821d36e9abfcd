/*
 * Compares two values with a culture-aware Comparer and reduces the result to ok when the first is
 * greater than or equal to the second, and to lower otherwise; LicenseManager passes it license
 * dates.
 */
using Brinevex.Realm.Client;
using System;
using System.Collections;
using System.Globalization;

namespace Brinevex.Networking
{
    internal enum ExpirationEnum
    {
        ok,
        lower
    }

    internal static class LicenseComparer
    {
        private static readonly Comparer _comparer = new Comparer(CultureInfo.CurrentCulture);

        private static readonly int GREATER = 1;

        private static readonly int EQUAL = 0;

        private static int CompareValues(object first, object second)
        {
            return _comparer.Compare(first, second);
        }

        internal static Exception CreateException(string message)
        {
            return new InvalidLicenseException(message);
        }

        internal static ExpirationEnum Compare(object first, object second)
        {
            int result = CompareValues(first, second);

            // Only results of exactly 1 or 0 count as ok, so any other positive value is treated
            // as lower.
            if (result.Equals(GREATER) || result.Equals(EQUAL))
            {
                return ExpirationEnum.ok;
            }

            return ExpirationEnum.lower;
        }
    }
}
