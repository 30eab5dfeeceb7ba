// Stand-in for the crowd counter's blob density engine (DensityEstimator with its trained model, file "cc" under
// Plugins/CrowdCounter), which is not in the source: it loads no model, so it has no detections and finds no clusters;
// the crowd counter's SoloCounter then never gets ready and the analyst counts with its other counters.
using System.Collections.Generic;
using System.Drawing;
using Gardalor;

namespace CrowdCounter
{
    public class EstimatorSettings
    {
    }

    public class EstimatorOptions
    {
        public EstimatorOptions(EstimatorSettings settings)
        {
            Settings = settings;
        }

        public EstimatorSettings Settings { get; private set; }

        public bool IsOneSided { get; set; }
    }

    /// <summary>A cluster of blobs found in a zone: its box.</summary>
    public class DensityCluster
    {
        public Rectangle Bounds;
    }

    public class DensityEstimator
    {
        private EstimatorOptions _options;

        public void Initialize(EstimatorOptions options, string modelPath)
        {
            _options = options;
        }

        public bool HasDetections()
        {
            return false;
        }

        public double GetBlobSize()
        {
            return 0;
        }

        public double GetSigma()
        {
            return 0;
        }

        public List<DensityCluster> DetectClusters(ImageData image, int blobSize, int searchRadius, List<Rectangle> areas,
            int minCount, PerspectiveModel mapper)
        {
            return new List<DensityCluster>();
        }
    }

    public static class ClusterMerger
    {
        /// <summary>Clusters whose boxes overlap become one (their boxes' union).</summary>
        public static List<DensityCluster> Merge(List<DensityCluster> clusters)
        {
            var merged = new List<DensityCluster>();
            foreach (var cluster in clusters)
            {
                var box = cluster.Bounds;
                for (int i = merged.Count - 1; i >= 0; i--)
                {
                    if (merged[i].Bounds.IntersectsWith(box))
                    {
                        box = Rectangle.Union(box, merged[i].Bounds);
                        merged.RemoveAt(i);
                    }
                }
                merged.Add(new DensityCluster { Bounds = box });
            }
            return merged;
        }
    }

    public static class ScaleEstimator
    {
        /// <summary>A person's size in pixels at the row, from the perspective (the blob's own size where there is none).</summary>
        public static double EstimateSize(double row, double blobSize, double imageHeight, PerspectiveModel mapper, double sigma)
        {
            return mapper == null ? blobSize : mapper.ComputeLinearResponse(imageHeight, row);
        }
    }
}
