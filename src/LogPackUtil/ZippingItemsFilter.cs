/*
 * Picks the contiguous run of an ascending-sorted list that covers a time range, starting at the
 * last item created at or before the range start.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LogPackUtil
{
    static class ZippingItemsFilter
    {
        public static List<ZippingItem> GetItemsInInterval(List<ZippingItem> zippingItems, DateTime startTimeLocal, DateTime endTimeLocal)
        {
            List<ZippingItem> resultSequence = new List<ZippingItem>();
            // With items at 1, 5, 9: range 6–8 returns [5]; range 0–3 finds no start, falls back
            // to the first item and returns [1]; range 0–0 finds neither and returns empty.
            var firstStreamNotGreaterThanStartInterval = zippingItems.LastOrDefault(zippingItem => zippingItem.CreationTimeLocal <= startTimeLocal);
            var lastStreamNotGreaterThanEndInterval = zippingItems.LastOrDefault(zippingItem => zippingItem.CreationTimeLocal <= endTimeLocal);
            if (firstStreamNotGreaterThanStartInterval == null && lastStreamNotGreaterThanEndInterval == null)
            {
                return resultSequence;
            }

            if (firstStreamNotGreaterThanStartInterval == null)
            {
                firstStreamNotGreaterThanStartInterval = zippingItems.First();
            }

            var indexStart = zippingItems.IndexOf(firstStreamNotGreaterThanStartInterval);
            var indexEnd = zippingItems.IndexOf(lastStreamNotGreaterThanEndInterval);
            resultSequence = zippingItems.GetRange(indexStart, indexEnd - indexStart + 1);
            return resultSequence;
        }
    }
}
