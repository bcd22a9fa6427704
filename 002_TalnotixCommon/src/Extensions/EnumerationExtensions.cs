/**
 *      @(#) EnumerationExtensions.cs
 *
 *      Extension methods for Enumeration.
 */

using System.Collections.Generic;
using System.Linq;

namespace Talnotix.Common.Extensions
{
    public static class EnumerationExtensions
    {
        /// <summary>
        /// Returns a non-null input unchanged, so callers can enumerate a possibly null sequence
        /// without checking it first.
        /// </summary>
        public static IEnumerable<T> EmptyIfNull<T>(this IEnumerable<T> enumerable)
        {
           return enumerable ?? Enumerable.Empty<T>();
        }
        
        public static IEnumerable<T> Distinct<T, TKey>(this IEnumerable<T> enumerable, 
                                                       System.Func<T, TKey> keySelector)
        {
            // Keeps only the first element of each key group, in order of first appearance: for
            // keys 1, 2, 1 the third element is dropped.
            return enumerable.GroupBy(keySelector).Select(e => e.First());
        }

        /// <summary>
        /// Not an extension method; it is called on the class and yields the given sequences one
        /// after another in argument order.
        /// </summary>
        public static IEnumerable<T> Concat<T>(params IEnumerable<T>[] enumerables)
        {
            return enumerables.SelectMany(r => r);
        }        
    }
}
