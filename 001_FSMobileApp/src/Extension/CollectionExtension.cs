using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace FSMobileApp.Extension
{
    public static class CollectionExtension
    {
        /// <summary>
        /// True when both lists hold the same items, in any order.
        /// </summary>
        public static bool EquivalentTo<T>(this List<T> list, List<T> other)
        {
            return list.Count == other.Count && !list.Except(other).Any() && !other.Except(list).Any();
        }

        /// <summary>
        /// The number of items, 0 for a null list.
        /// </summary>
        public static int SafeCount<T>(this IEnumerable<T> source)
        {
            return source?.Count() ?? 0;
        }

        public static void RemoveAll<T>(this ObservableCollection<T> collection, Func<T, bool> match)
        {
            foreach (var item in collection.Where(match).ToList())
                collection.Remove(item);
        }
    }
}
