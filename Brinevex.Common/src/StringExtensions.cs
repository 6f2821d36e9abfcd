/*
 * Gives true for any string with at least one character.
 */
namespace Brinevex.Common
{
    public static class StringExtensions
    {
        public static bool IsNotNullOrEmpty(this string value)
        {
            return !string.IsNullOrEmpty(value);
        }
    }
}
