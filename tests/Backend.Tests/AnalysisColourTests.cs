using Xunit;

namespace Backend.Tests
{
    public class AnalysisColourTests
    {
        // Colour clusters without pixels merge by density: place weighted by density, colour given again in CIE Lab
        // (sRGB red is L 53.23, a 80.11, b 67.22 by 013's ColorConversion).
        [Fact]
        public void ClustersMergeByDensityWithTheirColourInLab()
        {
            var left = new ClusterStatistics(0.2, 0.4, 255, 0, 0, 1, 1);
            var right = new ClusterStatistics(0.6, 0.8, 255, 0, 0, 3, 2);
            var merged = new ClusterStatistics(left, right);
            Assert.Equal(4, merged.Density);
            Assert.Equal(0.5, merged.NormalizedX, 6);
            Assert.Equal(0.7, merged.NormalizedY, 6);
            Assert.Equal(53.23, merged.Hue, 2);
            Assert.Equal(80.11, merged.Saturation, 2);
            Assert.Equal(67.22, merged.Brightness, 2);
            Assert.Equal(1, merged.ClusterId);
        }

        // Clusters of two different objects are not merged: the result keeps no colour and no density.
        [Fact]
        public void ClustersOfDifferentObjectsDoNotMerge()
        {
            var left = new ClusterStatistics(0.2, 0.4, 255, 255, 255, 1, 1) { ObjectIndex = 1 };
            var right = new ClusterStatistics(0.6, 0.8, 255, 255, 255, 3, 2) { ObjectIndex = 2 };
            var merged = new ClusterStatistics(left, right);
            Assert.Equal(0, merged.Density);
            Assert.Equal(0, merged.MeanRed);
        }
    }
}
