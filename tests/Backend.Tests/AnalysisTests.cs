using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Gardalor;
using Gardalor.Analysis;
using Xunit;

namespace Backend.Tests
{
    // The analysis's picture filters and helpers: the median pre-filter, the priority queue of the seeded region growing
    // (DetectionMerger) and the Sobel edge density.
    public class AnalysisTests
    {
        // Frame pre-filter: a 3x3 median removes a single bright pixel; the border, without a full window, stays zero.
        [Fact]
        public void MedianFilterRemovesAnImpulse()
        {
            var frame = new byte[5 * 5 * 3];
            for (int i = 0; i < frame.Length; i += 3) { frame[i] = 10; frame[i + 1] = 20; frame[i + 2] = 30; }
            int centre = (2 * 5 + 2) * 3;
            frame[centre] = frame[centre + 1] = frame[centre + 2] = 255;

            var filtered = MedianFilter.ApplyMedianFilter(5, 5, frame, 1);

            Assert.Equal(new byte[] { 10, 20, 30 }, new[] { filtered[centre], filtered[centre + 1], filtered[centre + 2] });
            Assert.Equal(new byte[] { 0, 0, 0 }, new[] { filtered[0], filtered[1], filtered[2] });
        }

        // The queue of the seeded region growing (DetectionMerger): smallest value first, equal values in insertion
        // order, and a removed entry never comes out.
        [Fact]
        public void PriorityQueueGivesSmallestFirstAndEqualValuesInOrder()
        {
            var queue = new PriorityQueue();
            var nodes = new[] { new PriorityQueueNode(0, 5f), new PriorityQueueNode(1, 3f), new PriorityQueueNode(2, 5f),
                                new PriorityQueueNode(3, 1f), new PriorityQueueNode(4, 4f) };
            foreach (var n in nodes) queue.Insert(n);
            queue.Remove(nodes[4]);

            var order = new System.Collections.Generic.List<int>();
            while (queue.Count > 0) order.Add(queue.RemoveMin().Index);
            Assert.Equal(new[] { 3, 1, 0, 2 }, order);
        }

        // A frame black on its left half and white on its right has edges only in the Sobel windows that straddle the
        // border: 2 of the 8 window columns, so a quarter of the windows; a uniform frame has none.
        [Fact]
        public void EdgeDensityCountsWindowsOnTheBorder()
        {
            const int size = 10;
            var pixels = new byte[size * size * 3];
            var mask = new byte[size, size];
            for (int x = 0; x < size; x++)
                for (int y = 0; y < size; y++)
                {
                    mask[x, y] = 1;
                    if (x >= 5)
                        for (int c = 0; c < 3; c++)
                            pixels[(y * size + x) * 3 + c] = 255;
                }

            Assert.Equal(0.25, ImageFilters2.ComputeEdgeDensity(pixels, mask, size, size, 100, size * 3));
            Assert.Equal(0.0, ImageFilters2.ComputeEdgeDensity(new byte[size * size * 3], mask, size, size, 100, size * 3));
        }
    }
}
