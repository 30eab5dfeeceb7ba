using System;
using System.Collections.Generic;
using System.Linq;

namespace Gardalor.Analysis.NeuroTracking
{
    /// <summary>
    /// The neuro tracking's input (NeuroTrackingSearchWorker): two objects' colour clusters (ClusterBuilder) compared
    /// part by part, the parts ClusterBuilder keeps (1 and 2). A row a part: how far apart the largest cluster of the part
    /// is in the two objects, in colour (L, a, b), place (X, Y) and share (Size); a part missing from either object gives
    /// a row of the value the caller names. ToVector lays the rows out one after another for the network.
    /// </summary>
    public static class VectorMath
    {
        /// <summary>The parts ClusterBuilder keeps (its part indexes 1 and 2).</summary>
        public const int ComparedParts = 2;

        /// <summary>L, a, b, X, Y, Size.</summary>
        public const int FeaturesPerPart = 6;

        public static double[,] CompareClusters(ObjectClusters sample, ObjectClusters query, double missingValue)
        {
            var result = new double[ComparedParts, FeaturesPerPart];
            for (var part = 1; part <= ComparedParts; part++)
            {
                var a = LargestCluster(sample, part);
                var b = LargestCluster(query, part);
                var row = part - 1;
                if (a == null || b == null)
                {
                    for (var f = 0; f < FeaturesPerPart; f++)
                        result[row, f] = missingValue;
                    continue;
                }
                result[row, 0] = Math.Abs(a.L - b.L);
                result[row, 1] = Math.Abs(a.a - b.a);
                result[row, 2] = Math.Abs(a.b - b.b);
                result[row, 3] = Math.Abs(a.X - b.X);
                result[row, 4] = Math.Abs(a.Y - b.Y);
                result[row, 5] = Math.Abs(a.Size - b.Size);
            }
            return result;
        }

        public static double[] ToVector(double[,] matrix)
        {
            var rows = matrix.GetLength(0);
            var columns = matrix.GetLength(1);
            var vector = new double[rows * columns];
            for (var r = 0; r < rows; r++)
                for (var c = 0; c < columns; c++)
                    vector[r * columns + c] = matrix[r, c];
            return vector;
        }

        private static PartCluster LargestCluster(ObjectClusters clusters, int part)
        {
            if (clusters == null || clusters.Clusters == null)
                return null;
            IEnumerable<PartCluster> ofPart = clusters.Clusters.Where(c => c.Part == part);
            return ofPart.OrderByDescending(c => c.Size).FirstOrDefault();
        }
    }
}
