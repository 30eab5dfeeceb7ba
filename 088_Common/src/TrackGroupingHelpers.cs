/*
 * Geometry and grouping helpers for frame part links. Links can be bucketed by source or
 * timestamp, and AssignGroupValues then writes one value per bucket to each of its members.
 * SelectNonOverlapping merges a primary and a secondary list and greedily keeps the best-scored
 * boxes while dropping those that overlap a kept box too much.
 */
using System.Collections.Generic;
using System;
using System.Windows;

using InteractiveSearch.Common;
using InteractiveSearch.Common.CrossCameraTracking;

using Gardalor.Archiving;


public static class TrackGroupingHelpers
{
    public static Point GetTopCenter(Rect rect)
    {
        // Midpoint of the top edge, e.g. Rect(0, 0, 10, 4) gives (5, 0).
        return rect.TopLeft + 0.5 * (rect.TopRight - rect.TopLeft);
    }

    /// <summary>
    /// Groups keep the order in which their keys first appear, and keys are matched by IndexOf
    /// equality with a linear scan per item; null input gives null, empty input gives an empty
    /// list.
    /// </summary>
    private static List<List<T0>> GroupByProperty<T0, T1>(List<T0> items, PropertyGetter<T0, T1> getter)
    {
        if (items == null) { return null; }
        List<List<T0>> groups = new List<List<T0>> ();
        List<T1> keys = new List<T1> ();
        for (int count = items.Count, i = 0; i < count; i++)
        {
            T1 key = getter(items[i]);
            int keyIndex = keys.IndexOf(key);
            if (keyIndex >= 0) { groups[keyIndex].Add(items[i]); }
            else
            {
                List<T0> group = new List<T0> ();
                group.Add(items[i]);
                groups.Add(group);
                keys.Add(key);
            }
        }
        return groups;
    }

    public static List<List<FramePartLink>> GroupBySourceId(List<FramePartLink> links)
    {
        return GroupByProperty(links, x => ((FrameLink)x).srcid);
    }

    public static List<List<FramePartLink>> GroupByTimestamp(List<FramePartLink> links)
    {
        return GroupByProperty(links, x => ((FrameLink)x).timestmp);
    }

    private static void AssignValue<T0, T1>(List<T0> group, T1 value, PropertySetter<T0, T1> setter)
    {
        if (group == null || group.Count == 0) { return; }
        for (int count = group.Count, i = 0; i < count; i++) { setter(group[i], value); }
    }

    /// <summary>
    /// values[i] goes to every item of groups[i], so values must line up with the group order
    /// produced by the GroupBy methods.
    /// </summary>
    public static void AssignGroupValues<T0, T1>(List<List<T0>> groups, List<T1> values, PropertySetter<T0, T1> setter)
    {
        // Both null is a no-op, one null or differing counts throw, and empty groups are skipped.
        if (groups == null && values == null) { return; }
        if (groups == null || values == null) { throw new ArgumentException("Группы не соответствуют свойствам"); }
        int count = groups.Count;
        if (count != values.Count) { throw new ArgumentException("Количество групп не соответствуют количеству свойств"); }
        for (int i = 0; i < count; i++) { AssignValue(groups[i], values[i], setter); }
    }

    public static List<FramePartLink> SelectNonOverlapping(List<FramePartLink> primary, List<FramePartLink> secondary, double overlapThreshold)
    {
        List<FramePartLink> all = new List<FramePartLink> (primary);
        all.AddRange(secondary);
        int count = all.Count;
        List<FramePartLink> result = new List<FramePartLink> ();
        double[] weights = new double[count];
        double[] scores = new double[count];
        Rect[] rects = new Rect[count];
        for (int i = 0; i < count; i++)
        {
            // Primary boxes weigh 1 and secondary boxes 0.1, so a primary box wins most contests
            // with an overlapping secondary one.
            if (i < primary.Count) { weights[i] = 1; }
            else { weights[i] = 0.1; }
            FramePartLink link = all[i];
            rects[i] = link.position;
        }
        double[,] overlaps = new double[count, count];
        for (int i = 0; i < count; i++)
        {
            scores[i] = weights[i];
            Rect rect = rects[i];
            for (int j = i - 1; j >= 0; j--)
            {
                Rect other = rects[j];
                double overlap = GetArea(Rect.Intersect(rect, other));
                double maxArea;
                overlaps[i, j] = overlaps[j, i] = overlap;
                maxArea = Math.Max(GetArea(rect), GetArea(other));
                // Each box's score is its weight plus each overlap times the other's weight over
                // the larger area, e.g. a 100-area primary box fully containing a 50-area
                // secondary one scores 1 + 50 × 0.1 / 100 = 1.05, while the secondary scores 0.1 +
                // 50 × 1 / 100 = 0.6.
                scores[i] += overlap * weights[j] / maxArea;
                scores[j] += overlap * weights[i] / maxArea;
            }
        }
        // The sort is ascending, so the loop below walks from the highest score down.
        int[] order = GetSortedIndices(scores);
        for (int i = count - 1; i >= 0; i--)
        {
            int index = order[i];
            if (index >= 0)
            {
                result.Add(all[index]);
                for (int j = i - 1; j >= 0; j--)
                {
                    int otherIndex = order[j];
                    if (otherIndex >= 0)
                    {
                        double minArea = Math.Min(GetArea(rects[otherIndex]), GetArea(rects[index]));
                        // A lower-scored box is dropped when the intersection is at least
                        // threshold times the smaller area, e.g. threshold 0.5, areas 100 and 40
                        // and intersection 25 gives 25 ≥ 20, so it is marked -1 and skipped.
                        if (overlaps[index, otherIndex] >= overlapThreshold * minArea) { order[j] = -1; }
                    }
                }
            }
        }
        return result;
    }

    static double GetArea(Rect rect)
    {
        double area = 0;
        // Rect.Intersect of disjoint rects yields an empty rect, which counts as zero area here.
        if (!rect.IsEmpty) { area = rect.Width * rect.Height; }
        return area;
    }

    static int[] GetSortedIndices(double[] values)
    {
        int[] indices = new int[values.Length];
        for (int i = 0; i < indices.Length; i++) { indices[i] = i; }
        // Array.Sort reorders values in place along with the indices, so the caller's array ends
        // up sorted too.
        Array.Sort(values, indices);
        return indices;
    }
}
