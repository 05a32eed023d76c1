using System;
using System.Collections.Generic;
using System.Linq;
using Telbevex.Base.Objects.PivotTree;

namespace Telbevex.Base.ViewModels.Pivot
{
    // The dashboard shows starter buckets in their own order: by each
    // bucket's index, index 0 leftmost.  Every path that materialises
    // buckets sorts through this one method.
    public static class PivotDashboardOrder
    {
        public static List<ActivityStateForAppScope> ByBucketIndex(
            IEnumerable<ActivityStateForAppScope> buckets)
        {
            if (buckets == null) return new List<ActivityStateForAppScope>();
            // OrderBy is stable, so buckets with equal indexes keep their incoming order; null
            // buckets are dropped.
            return buckets.Where(b => b != null).OrderBy(b => b.index).ToList();
        }

        /// <summary>
        /// Re-sequence the rows a query hands back into the siblings'
        /// POSITION order - the order siblings hold in the pivot tree.
        ///
        /// Pass the page's query results and the full sibling set.
        /// Rows <paramref name="key"/> does not locate sort last, keeping their
        /// query order: an unknown row is left where it was, as for
        /// <see cref="ByBucketIndex"/>.
        /// </summary>
        public static List<T> ByTreePosition<T>(
            IReadOnlyList<T> picked,
            IEnumerable<T> siblings,
            Func<T, string?> key)
        {
            if (picked == null || picked.Count == 0) return new List<T>();
            // Without siblings there is nothing to rank by, so a copy of the picked rows is
            // returned in query order.
            if (siblings == null) return new List<T>(picked);

            // First position wins: a sibling appearing twice sits where its
            // first occurrence does.  Keys are matched ordinally.
            var position = new Dictionary<string, int>(StringComparer.Ordinal);
            var n = 0;
            foreach (var s in siblings)
            {
                var k = s == null ? null : key(s);
                if (k != null && !position.ContainsKey(k)) position[k] = n;
                // The counter advances for null siblings and unkeyed ones too, so positions follow
                // raw sibling indexes.
                n++;
            }

            return picked
                .Select((item, pickIndex) =>
                {
                    var k = item == null ? null : key(item);
                    // Rows whose key is unknown or null take int.MaxValue, and the secondary sort
                    // on pickIndex then keeps them in their query order at the end.
                    var p = k != null && position.TryGetValue(k, out var at) ? at : int.MaxValue;
                    return (item, p, pickIndex);
                })
                .OrderBy(x => x.p).ThenBy(x => x.pickIndex)
                .Select(x => x.item)
                .ToList();
        }
    }
}
