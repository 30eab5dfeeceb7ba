/*
 * Groups near-identical rectangles and keeps one winner per group. ClusterIndices partitions any
 * list with a union-find over every ordered pair that the equivalence predicate accepts, and
 * returns a class label for each item. RectanglesOverlap is the predicate used for rectangles: it
 * compares all four edges within a tolerance scaled by the smaller size. KeepBestRectangles
 * combines the two, keeping the heaviest rectangle of each class and rewriting the caller's
 * parallel rectangle and weight lists in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows;
using static Gardalor.Analysis.ObjectIndexing.HumanIndex;


public static class RectangleClustering {
        
    /// <summary>
    /// Decides whether two items belong to the same class; eps is passed through unchanged from the
    /// caller.
    /// </summary>
    public delegate bool EqPredicate<in T>(T obj1, T obj2, double eps);

    /// <summary>
    /// disjointSet holds a parent index per item, or -1 for a root, and rank bounds tree height so
    /// shorter trees go under taller ones. The predicate is called for every ordered pair, n·(n−1)
    /// calls, so one accepting direction is enough to join two items; an empty list returns an
    /// empty list.
    /// </summary>
    public static List<int> ClusterIndices<T0>(List<T0> list, EqPredicate<T0> p, double e) {
        var n = list.Count;
        var disjointSet = new List<int>(n);
        var rank = new List<int>(n);
        for (int i = 0; i < n; i++) {
            disjointSet.Add(-1);
            rank.Add(0);
        }
        for (int i = 0; i < n; i++) {
            int r = i;
            while (disjointSet[r] >= 0)
                r = disjointSet[r];
            for (int j = 0; j < n; j++) {
                if (i == j)
                    continue;
                if (p(list[i], list[j], e)) {
                    int r2 = j;
                    while (disjointSet[r2] >= 0)
                        r2 = disjointSet[r2];
                    if (r2 != r) {
                        int rankR = rank[r];
                        int rankR2 = rank[r2];
                        if (rankR > rankR2) {
                            disjointSet[r2] = r;
                        } else {
                            disjointSet[r] = r2;
                            if (rankR == rankR2) {
                                rank[r2]++;
                            }
                            // After the union, r always names the merged root, so later j in the
                            // same pass attach to it.
                            r = r2;
                        }
                        // Path compression points every node on the chains from j and from i
                        // straight at the new root.
                        int k = j;
                        int jj;
                        while ((jj = disjointSet[k]) >= 0) {
                            disjointSet[k] = r;
                            k = jj;
                        }
                        k = i;
                        while ((jj = disjointSet[k]) >= 0) {
                            disjointSet[k] = r;
                            k = jj;
                        }
                    }
                }
            }
        }
        var b = new List<int>(n);
        for (int i = 0; i < n; i++)
            b.Add(-1);
        int numClasses = 0;
        for (int i = 0; i < n; i++) {
            int r = i;
            while (disjointSet[r] >= 0)
                r = disjointSet[r];
            // A root's rank is overwritten with the bitwise complement of its class number, which
            // is negative and so marks the root as labeled; applying ~ again recovers the number
            // for every member. With items 0 and 2 equivalent and 1 alone, the labels come out 0,
            // 1, 0, numbered by first appearance.
            if (rank[r] >= 0)
                rank[r] = ~numClasses++;
            b[i] = ~rank[r];
        }
        return b;
    }

    public static bool RectanglesOverlap(Rectangle r1, Rectangle r2, double eps) {
        // With eps 0.2 and sizes 100×50 and 110×60, delta is 0.2·(100+50)·0.5 = 15, so a second
        // rectangle offset by (5, 5) still matches: its right and bottom edges differ by exactly
        // 15.
        double delta = eps*(Math.Min(r1.Width, r2.Width)+Math.Min(r1.Height, r2.Height))*0.5;
        return Math.Abs(r1.X - r2.X) <= delta &&
               Math.Abs(r1.Y - r2.Y) <= delta &&
               Math.Abs(r1.X + r1.Width - r2.X - r2.Width) <= delta &&
               Math.Abs(r1.Y + r1.Height - r2.Y - r2.Height) <= delta;
    }
    /// <summary>
    /// rects and weights are parallel, and weights needs an entry for every rectangle; an empty
    /// list is left untouched.
    /// </summary>
    public static void KeepBestRectangles(List<Rectangle> rects, List<double> weights, double groupingThreshold) {
        if (rects.Count == 0)
            return;
        List<int> labels = ClusterIndices(rects, RectanglesOverlap, groupingThreshold);
        // Sized to the item count rather than the class count, so trailing slots stay at weight 0
        // and are skipped by the copy loop.
        int nclasses = labels.Count;
        var rrects = new List<Rectangle>(nclasses);
        var rweights = new List<double>(nclasses);
        for (int i = 0; i < nclasses; i++) {
            rrects.Add(Rectangle.Empty);
            rweights.Add(0);
        }
        for (int i = 0; i < labels.Count; i++) {
            // The comparison is strictly greater, so among equal weights the earlier rectangle
            // stays, and a weight of 0 or less never claims a slot.
            if (weights[i] > rweights[labels[i]]) {
                rweights[labels[i]] = weights[i];
                rrects[labels[i]] = new Rectangle(rects[i].Left, rects[i].Top, rects[i].Width, rects[i].Height);
            }
        }
        // The caller's lists are refilled in place, in class-label order.
        rects.Clear();
        weights.Clear();
        int j;
        // Empty slots are skipped; only winners
        // above 0.5 are kept.
        for (j = 0; j < rweights.Count; j++) {
            if (rweights[j] > 0.5) {
                rects.Add(rrects[j]);
                weights.Add(rweights[j]);
            }
        }
    }
}
