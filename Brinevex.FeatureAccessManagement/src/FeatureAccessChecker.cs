/*
 * Holds one shared table of feature gates keyed by name. Each SetAccess overload writes only when
 * CanChange allows it, so a disabled or conditional feature is locked: later flag or gate writes
 * are silently skipped, while a callback write throws. IsEnabled reads the table and falls back to
 * a default, true unless one is given.
 */
using System;
using System.Collections.Generic;

namespace Brinevex.FeatureAccessManagement
{
    public static class FeatureAccessChecker
    {
        private static Dictionary<string, FeatureGate> values = new Dictionary<string, FeatureGate>();

        private static bool CanChange(string feature)
        {
            // && binds first, so unknown names and fixed gates that are enabled may change, while
            // a fixed false or any callback gate stays. The callback is never run here.
            return !values.ContainsKey(feature) || !values[feature].IsConditional && values[feature].IsEnabled;
        }

        /// <summary>
        /// Sets <see cref="FeatureGate"/>
        /// </summary>
        public static void SetAccess(FeatureGate feature)
        {
            if (CanChange(feature.Name))
            {
                FeatureAccessChecker.values[feature.Name] = feature;
            }
        }

        public static void SetAccess(string feature, bool value)
        {
            if (CanChange(feature))
            {
                FeatureAccessChecker.values[feature] = new FeatureGate(feature, value);
            }
        }

        /// <summary>
        /// Sets callback function for conditional feature unlock.
        /// </summary>
        public static void SetAccess(string feature, Func<bool> callback)
        {
            if (CanChange(feature))
            {
                FeatureAccessChecker.values[feature] = new FeatureGate(feature, callback);
            } else throw new Exceptions.FeatureAccessException("Feature is already restricted and cannot be used conditionally.");
        }

        public static bool IsEnabled(string feature) => IsEnabled(feature, true);

        public static bool IsEnabled(string feature, bool defaultValue)
        {
            if (FeatureAccessChecker.values.ContainsKey(feature))
            {
                return FeatureAccessChecker.values[feature].IsEnabled;
            }

            return defaultValue;
        }
    }
}
