using System.Collections;

namespace Brinevex.Pos.Common.Extensions
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// True for null or for a sequence without elements.
        /// </summary>
        public static bool IsNullOrEmpty(this IEnumerable source)
        {
            return source == null || !source.GetEnumerator().MoveNext();
        }
    }
}
