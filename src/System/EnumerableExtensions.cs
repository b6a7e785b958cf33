using System.Collections.Generic;

namespace System
{
    /// <summary>
    /// Sequence helpers missing from .NET Framework.
    /// </summary>
    public static class EnumerableExtensions
    {
        /// <summary>
        /// The first element for each distinct key, in source order.
        /// </summary>
        public static IEnumerable<T> DistinctBy<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector)
        {
            var seenKeys = new HashSet<TKey>();
            foreach (var element in source)
            {
                if (seenKeys.Add(keySelector(element)))
                    yield return element;
            }
        }
    }
}
