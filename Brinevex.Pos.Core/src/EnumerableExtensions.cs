using System;
using System.Collections.Generic;
using System.Linq;

namespace Brinevex.Pos.Core
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// The items of a tree: this level's items first, then, for each item, what flattening its
        /// children yields. A null child set is a leaf.
        /// </summary>
        public static IEnumerable<T> Flatten<T>(this IEnumerable<T> source, Func<T, IEnumerable<T>> childSelector)
        {
            return source.Concat(source.SelectMany(x => childSelector(x)?.Flatten(childSelector) ?? Enumerable.Empty<T>()));
        }
    }
}
