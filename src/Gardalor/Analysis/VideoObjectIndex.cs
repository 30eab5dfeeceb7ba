using System;
using System.Collections.Generic;

namespace Gardalor.Analysis
{
    /// <summary>
    /// An object's colour appearance: its colour clusters' descriptors (position sx, sy and colour
    /// sr, sg, sb scaled to the object, share sn of its pixels). IsDrawn marks an index a user drew
    /// as a search example rather than one taken from video.
    /// </summary>
    public class VideoObjectIndex
    {
        public List<ColorCluster> clusters = new List<ColorCluster>();

        public bool IsDrawn;

        /// <summary>
        /// Each cluster's distance to the nearest cluster of the other index, weighted by its share
        /// of pixels, taken both ways and averaged.
        /// </summary>
        public double CompareTo(VideoObjectIndex other)
        {
            return (WeightedNearest(clusters, other.clusters) + WeightedNearest(other.clusters, clusters)) / 2.0;
        }

        /// <summary>
        /// A drawn index has no real pixel shares: each drawn cluster counts alike and is matched
        /// to the nearest cluster of this index.
        /// </summary>
        public double CompareWithDrawnByUser(VideoObjectIndex drawn)
        {
            if (drawn.clusters.Count == 0 || clusters.Count == 0)
                return double.MaxValue;
            double sum = 0.0;
            foreach (ColorCluster d in drawn.clusters)
                sum += Nearest(d, clusters);
            return sum / drawn.clusters.Count;
        }

        private static double WeightedNearest(List<ColorCluster> from, List<ColorCluster> to)
        {
            if (from.Count == 0 || to.Count == 0)
                return double.MaxValue;
            double sum = 0.0, weight = 0.0;
            foreach (ColorCluster c in from)
            {
                sum += c.sn * Nearest(c, to);
                weight += c.sn;
            }
            return weight > 0.0 ? sum / weight : double.MaxValue;
        }

        private static double Nearest(ColorCluster c, List<ColorCluster> to)
        {
            double min = double.MaxValue;
            foreach (ColorCluster o in to)
                min = Math.Min(min, Distance(c, o));
            return min;
        }

        // Colour distance in RGB scaled to 0..1 plus the distance of the positions.
        private static double Distance(ColorCluster a, ColorCluster b)
        {
            double dr = a.sr - b.sr, dg = a.sg - b.sg, db = a.sb - b.sb;
            double dx = a.sx - b.sx, dy = a.sy - b.sy;
            return Math.Sqrt(dr * dr + dg * dg + db * db) / (255.0 * Math.Sqrt(3.0)) + Math.Sqrt(dx * dx + dy * dy);
        }
    }
}
