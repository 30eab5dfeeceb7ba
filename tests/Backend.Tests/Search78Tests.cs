using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Gardalor.Analysis;
using Xunit;

namespace Backend.Tests
{
    public class Search78Tests
    {
        // A B, G, R picture: top half red, bottom half blue.
        private static byte[] RedOverBlue(int width, int height)
        {
            var rgb = new byte[width * height * 3];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    int i = (y * width + x) * 3;
                    if (y < height / 2) rgb[i + 2] = 220; else rgb[i + 0] = 220;
                    rgb[i + 1] = 20;
                }
            return rgb;
        }

        // The indexator's colour clusters of an object (ColorClusterer3, as MotionMapRefiner calls it): a person in a red
        // top and blue trousers gives two clusters, the red one above, the blue one below, each its half of the pixels.
        [Fact]
        public void ObjectSplitsIntoItsColourClusters()
        {
            int width = 20, height = 40;
            var mask = new byte[width, height];
            for (int x = 0; x < width; x++)
                for (int y = 0; y < height; y++)
                    mask[x, y] = 1;

            List<ColorCluster> clusters = ColorClusterer3.DetectColorClusters(RedOverBlue(width, height), mask, width * 3, width, height, 1, new Rect(0, 0, width, height));

            var big = clusters.Where(c => c.clpix.Count > 0).OrderBy(c => c.clpix.Average(p => p.Y)).ToList();
            Assert.Equal(2, big.Count);
            Assert.True(big[0].clpix.All(p => p.Y < height / 2));
            Assert.True(big[1].clpix.All(p => p.Y >= height / 2));
            Assert.Equal(width * height / 2, big[0].clpix.Count);
        }
    }
}
