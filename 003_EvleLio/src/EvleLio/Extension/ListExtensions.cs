/*
 * Adds a lazy DistinctBy extension that streams the source and keeps its order.
 */
using System;
using System.Collections.Generic;

namespace EvleLio.Extension
{
    public static class ListExtensions
    {
        public static IEnumerable<TSource> DistinctBy<TSource, TKey>(
           this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        {
            // HashSet.Add returns false for a key already seen, so only the first element for each
            // key is yielded.
            HashSet<TKey> seenKeys = new HashSet<TKey>();
            foreach (TSource element in source)
                if (seenKeys.Add(keySelector(element)))
                    yield return element;
        }
    }
}
