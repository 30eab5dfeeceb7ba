/*
 * Splits the mask pixels of one object inside a bounding rectangle into colour clusters. Pixels
 * are read as three bytes per pixel, stored blue, green, red, at y * stride + x * 3. Segmentation
 * first peels hue bands off a circular hue histogram and then value bands off achromatic
 * leftovers, using a state grid so no pixel is taken twice. The clusters are then split into
 * 4-connected regions. The full analysis also merges similar regions, splits again and computes
 * each cluster's stats. Every cluster built here is active and carries the given object index.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using Gardalor.Analysis;
using Point = System.Drawing.Point;

public partial class ColorClusterAnalyzer
{
    /// <summary>
    /// Both inputs must reach 0.1. When one is under 0.2, the other must exceed 0.5; otherwise
    /// their sum must exceed 0.5. For example, a = 0.3 and b = 0.3 pass on the sum of 0.6, while a
    /// = 0.15 and b = 0.4 fail because b is not above 0.5.
    /// </summary>
    public static bool IsColorful(double a, double b)
    {
        if (b < 0.1 || a < 0.1)
        {
            return false;
        }
        if (b < 0.2)
        {
            return a > 0.5;
        }

        if (a < 0.2)
        {
            return b > 0.5;
        }

        return (a + b) > 0.5f;
    }

    /// <summary>
    /// Returns true when ColorRanges does not class the colour as achromatic, and serves as the
    /// test for joining a hue band. Hue is cut to whole degrees and saturation and value to
    /// hundredths, with 360 and 100 pulled down to 359 and 99 so the top of each range stays a
    /// valid index.
    /// </summary>
    public static bool IsExcludedColor(double hue, double saturation, double value)
    {
        try
        {
            int hueIndex = (int)hue;
            if (hueIndex == 360) hueIndex--;
            var saturationIndex = (int)(saturation * 100.0);
            if (saturationIndex == 100) saturationIndex--;
            var valueIndex = (int)(value * 100.0);
            if (valueIndex == 100) valueIndex--;
            return !ColorRanges.IsAchromatic(hueIndex, saturationIndex, valueIndex);
        }
        catch (Exception)
        {
        }

        // If the lookup throws, any colour whose saturation and value both exceed 0.05 passes.
        return saturation > 0.05 && value > 0.05;
    }

    /// <summary>
    /// Rebuilds the clusters so each is one 4-connected patch. A pixel shared by two clusters keeps
    /// the later cluster's label, and each separate patch of a label becomes a new cluster filled
    /// from the image, not copied from the input.
    /// </summary>
    private static List<ColorCluster> SplitIntoConnectedClusters(int width, int height, List<ColorCluster> clusters, int objectIndex, byte[] image, int stride)
    {
        int[,] labels = new int[width, height];
        for (int i = 0; i < clusters.Count; i++)
        {
            for (int j = 0; j < clusters[i].clpix.Count; j++)
            {
                // Labels are the cluster index plus one, so 0 marks a pixel in no cluster.
                labels[clusters[i].clpix[j].X, clusters[i].clpix[j].Y] = i + 1;
            }
        }

        var regions = new List<ColorCluster>();
        var visited = new bool[width, height];
        for (var x = 0; x < width; x++)
        {
            for (var y = 0; y < height; y++)
            {
                if (labels[x, y] > 0 && !visited[x, y])
                {
                    regions.Add(FloodFillCluster(x, y, labels, visited, objectIndex, image, width, height, stride));
                }
            }
        }

        return regions;
    }

    /// <summary>
    /// Works on mask pixels equal to 1 inside bounds, in three stages: repeated hue bands, then
    /// repeated value bands of achromatic pixels, then one cluster of the remainder. In the state
    /// grid, which starts as a copy of the mask, 1 means unassigned and 2 means taken, so each
    /// pixel lands in at most one cluster.
    /// </summary>
    private static List<ColorCluster> SegmentByHueAndValue(byte[] image, byte[,] mask, int stride, int width, int height, int objectIndex, Rect bounds)
    {
        var left = (int)bounds.Left;
        int right = (int)bounds.Right;
        var top = (int)bounds.Top;
        var bottom = (int)bounds.Bottom;
        var state = new byte[width, height];
        var clusters = new List<ColorCluster>();
        var hueHistogram = new int[360];
        for (var i = 0; i < width; i++)
        {
            for (var j = 0; j < height; j++)
            {
                state[i, j] = mask[i, j];
            }
        }

        for (var x = left; x < right; x++)
        {
            for (var y = top; y < bottom; y++)
            {
                if (mask[x, y] == 1)
                {
                    // Because the bytes are stored blue, green, red, the red byte at offset + 2 is
                    // passed first to RgbToHsv.
                    var offset = (y * stride) + (x * 3);
                    var blue = image[offset];
                    var green = image[offset + 1];
                    double hue;
                    double saturation;
                    double value;
                    ColorConverter.RgbToHsv(image[offset + 2], green, blue, out hue, out saturation, out value);
                    if (IsExcludedColor(hue, saturation, value))
                    {
                        hueHistogram[(int)hue]++;
                    }
                }
            }
        }

        var hueWindow = 20;
        // Each pass takes the densest 20-degree hue window and widens it while its edges stay
        // dense. It makes the band a cluster, then clears the band's bins. The loop ends when the
        // chosen band holds no pixels.
        while (true)
        {
            var windowSum = 0;
            for (var n = 0; n < hueWindow; n++)
            {
                windowSum += hueHistogram[n];
            }

            var peakSum = windowSum;
            var peakStart = 0;
            // Slides the window one degree at a time, adding the entering bin and dropping the
            // leaving one. Windows wrapping past 359 are therefore covered, and on ties the
            // earliest start is kept.
            for (var start = 1; start < 360; start++)
            {
                windowSum += hueHistogram[(start + hueWindow - 1) % 360] - hueHistogram[start - 1];
                if (windowSum > peakSum)
                {
                    peakSum = windowSum;
                    peakStart = start;
                }
            }

            var edgeWidth = 10;
            var peakDensity = (double)peakSum / hueWindow;
            var edgeSum = 0;
            // Edge sums cover edgeWidth bins, the same bins the slide below adds and removes.
            for (var h = (peakStart + 359) % 360; h != (peakStart + edgeWidth - 1) % 360; h = (h + 1) % 360)
            {
                edgeSum += hueHistogram[h];
            }

            var lowHue = (peakStart + 359) % 360;
            // The edge window steps down one bin while its mean stays above half the peak window's
            // mean. The second test stops it after a full turn of the circle.
            while (edgeSum / (double)edgeWidth > peakDensity / 2.0 && lowHue != (peakStart + hueWindow) % 360)
            {
                edgeSum += hueHistogram[(lowHue + 359) % 360] - hueHistogram[(lowHue + edgeWidth - 1) % 360];
                lowHue = (lowHue + 359) % 360;
            }

            lowHue = (lowHue + 1) % 360;
            edgeSum = 0;
            for (var h = (peakStart + hueWindow - edgeWidth + 1) % 360; h != (peakStart + hueWindow) % 360; h = (h + 1) % 360)
            {
                edgeSum += hueHistogram[h];
            }

            // The upper edge window starts at peakStart + 11, covering the peak window's top 10
            // bins. It steps up while dense, unless that would run into lowHue.
            var highHue = (peakStart + hueWindow - edgeWidth + 1) % 360;
            while (edgeSum / (double)edgeWidth > peakDensity / 2.0 && (highHue + edgeWidth) % 360 != lowHue)
            {
                edgeSum += hueHistogram[(highHue + edgeWidth) % 360] - hueHistogram[highHue];
                highHue = (highHue + 1) % 360;
            }

            // Trace with peakStart 100 and sparse edges: lowHue goes to 99, then back to 100, and
            // highHue stays 111, then becomes 119. The band is exactly the peak window, 100 to
            // 119.
            highHue = (highHue + edgeWidth - 2) % 360;
            peakSum = 0;
            for (var h = lowHue; h != (highHue + 1) % 360; h = (h + 1) % 360)
            {
                peakSum += hueHistogram[h];
            }

            // Earlier bands' bins are zeroed, so once every counted pixel is claimed this sum is 0
            // and the hue stage ends.
            if (peakSum <= 0)
            {
                break;
            }

            var cluster = new ColorCluster
            {
                active = true,
                objix = objectIndex
            };

            for (var x = left; x < right; x++)
            {
                for (var y = top; y < bottom; y++)
                {
                    if (state[x, y] == 1)
                    {
                        var offset = (y * stride) + (x * 3);
                        var blue = image[offset];
                        var green = image[offset + 1];
                        double hue;
                        double saturation;
                        double value;
                        ColorConverter.RgbToHsv(image[offset + 2], green, blue, out hue, out saturation, out value);
                        // IsHueInRange handles bands that wrap past 0 degrees. Reusing the
                        // histogram's colour test keeps the claimed pixels matched to the counted
                        // ones.
                        if (IsHueInRange((int)hue, lowHue, highHue, 360) && IsExcludedColor(hue, saturation, value))
                        {
                            ColorClusterAnalyzer2.AddPixelToCluster(cluster, x, y, image, stride);
                            state[x, y] = 2;
                        }
                    }
                }
            }

            clusters.Add(cluster);
            for (var h = lowHue; h != (highHue + 1) % 360; h = (h + 1) % 360)
            {
                hueHistogram[h] = 0;
            }
        }

        // pixelCount ends as the number of unclaimed pixels that ColorRanges calls achromatic;
        // chromatic ones are counted and then uncounted.
        var pixelCount = 0;
        var valueWindow = 20;
        var valueHistogram = new int[101];
        for (var x = left; x < right; x++)
        {
            for (var y = top; y < bottom; y++)
            {
                if (state[x, y] != 1)
                {
                    continue;
                }

                pixelCount++;
                var offset = (y * stride) + (x * 3);
                var blue = image[offset];
                var green = image[offset + 1];
                double hue;
                double saturation;
                double value;
                ColorConverter.RgbToHsv(image[offset + 2], green, blue, out hue, out saturation, out value);
                if (ColorRanges.IsAchromatic(hue, saturation, value))
                {
                    valueHistogram[(int)(value * 100.0)]++;
                }
                else
                {
                    pixelCount--;
                }
            }
        }

        // With no achromatic leftovers, both the value stage and the remainder cluster are
        // skipped, so any leftover pixels join no cluster.
        if (pixelCount > 0)
        {
            while (true)
            {
                var windowSum = 0;
                var peakSum = 0;
                var peakStart = 0;
                for (var n = 0; n < valueWindow; n++)
                {
                    windowSum += valueHistogram[n];
                }

                peakSum = windowSum;
                peakStart = 0;
                // The last start is 81, whose window covers bins 81 to 100, so the window stays
                // inside the 101 bins.
                for (var start = 1; start <= 100 - valueWindow + 1; start++)
                {
                    windowSum += valueHistogram[(start + valueWindow) - 1] - valueHistogram[start - 1];
                    if (windowSum > peakSum)
                    {
                        peakSum = windowSum;
                        peakStart = start;
                    }
                }

                // The band grows by up to 10 bins on each side of the peak window, clipped to 0
                // and 100. For peakStart 40 it spans 30 to 69; for peakStart 0 it spans 0 to 29.
                var lowValue = peakStart - 1;
                while (lowValue >= 0 && lowValue >= peakStart - 10)
                {
                    peakSum += valueHistogram[lowValue];
                    lowValue--;
                }

                lowValue++;
                var highValue = peakStart + valueWindow;
                while (highValue <= 100 && highValue < peakStart + valueWindow + 10)
                {
                    peakSum += valueHistogram[highValue];
                    highValue++;
                }

                highValue--;
                // Stops when a band holds under a tenth of pixelCount. That count is fixed before
                // the first band, so the threshold does not shrink as bands are removed.
                if (peakSum * 10 < pixelCount)
                {
                    break;
                }

                var valueCluster = new ColorCluster
                {
                    active = true,
                    objix = objectIndex
                };

                for (var x = left; x < right; x++)
                {
                    for (var y = top; y < bottom; y++)
                    {
                        if (state[x, y] != 1)
                        {
                            continue;
                        }

                        var offset = (y * stride) + (x * 3);
                        var blue = image[offset];
                        var green = image[offset + 1];
                        double hue;
                        double saturation;
                        double value;
                        ColorConverter.RgbToHsv(image[offset + 2], green, blue, out hue, out saturation, out value);
                        var valueIndex = (int)(value * 100.0);
                        if (valueIndex < lowValue || valueIndex > highValue || !ColorRanges.IsAchromatic(hue, saturation, value))
                        {
                            continue;
                        }

                        ColorClusterAnalyzer2.AddPixelToCluster(valueCluster, x, y, image, stride);
                        state[x, y] = 2;
                    }
                }

                for (var v = lowValue; v <= highValue; v++)
                {
                    valueHistogram[v] = 0;
                }

                clusters.Add(valueCluster);
            }

            // Gathers whatever neither stage claimed and is kept only if nonempty.
            var restCluster = new ColorCluster
            {
                active = true,
                objix = objectIndex
            };

            for (var x = left; x < right; x++)
            {
                for (var y = top; y < bottom; y++)
                {
                    if (state[x, y] == 1)
                    {
                        ColorClusterAnalyzer2.AddPixelToCluster(restCluster, x, y, image, stride);
                    }
                }
            }

            if (restCluster.clpix.Count > 0)
            {
                clusters.Add(restCluster);
            }
        }

        return clusters;
    }

    /// <summary>
    /// Segments, then splits into connected regions, without the merge and stats steps of
    /// AnalyzeColorRegions.
    /// </summary>
    public static List<ColorCluster> DetectClusters(byte[] image, byte[,] mask, int stride, int width, int height, int objectIndex, Rect bounds)
    {
        var clusters = SegmentByHueAndValue(image, mask, stride, width, height, objectIndex, bounds);
        clusters = SplitIntoConnectedClusters(width, height, clusters, objectIndex, image, stride);
        return clusters;
    }

    /// <summary>
    /// A neutral cluster merges only with another neutral one whose value differs by under 0.2,
    /// such as 0.3 and 0.45, and never with a chromatic one. Two chromatic clusters defer to
    /// ColorRanges.AreSimilar.
    /// </summary>
    private static bool CanMerge(bool firstNeutral, double firstSaturation, double firstValue, double firstHue, bool secondNeutral, double secondSaturation, double secondValue, double secondHue)
    {
        if (firstNeutral || secondNeutral)
        {
            return firstNeutral & secondNeutral & (Math.Abs(firstValue - secondValue) < 0.2);
        }

        return ColorRanges.AreSimilar(firstHue, firstSaturation, firstValue, secondHue, secondSaturation, secondValue);
    }

    /// <summary>
    /// Attaches each cluster to its nearest mergeable predecessor and rebuilds one cluster per
    /// root. The descending sort by pixel count means a cluster can only join one at least as
    /// large.
    /// </summary>
    private static List<ColorCluster> MergeSimilarClusters(List<ColorCluster> clusters, int width, int height, int objectIndex)
    {
        clusters = Enumerable.ToList(Enumerable.OrderByDescending(clusters, cl => cl.clpix.Count));
        var count = clusters.Count;
        var hues = new double[count];
        var saturations = new double[count];
        var values = new double[count];
        var reds = new byte[count];
        var greens = new byte[count];
        var blues = new byte[count];
        for (var i = 0; i < count; i++)
        {
            // Each cluster's colour is r1, g1 and b1 divided by its pixel count and rounded to a
            // byte. That colour drives the HSV values and neutral flags below.
            reds[i] = (byte)Math.Round(clusters[i].r1 / clusters[i].clpix.Count);
            greens[i] = (byte)Math.Round(clusters[i].g1 / clusters[i].clpix.Count);
            blues[i] = (byte)Math.Round(clusters[i].b1 / clusters[i].clpix.Count);
            ColorConverter.RgbToHsv(reds[i], greens[i], blues[i], out hues[i], out saturations[i], out values[i]);
        }

        var neutral = new bool[count];
        for (var i = 0; i < count; i++)
        {
            var classification = ColorConverter.ClassifyColor(reds[i], greens[i], blues[i]);
            neutral[i] = classification.IsGray || classification.IsWhite || classification.IsBlack || classification.IsBrown;
        }

        var parent = new int[clusters.Count];
        for (var i = 0; i < clusters.Count; i++)
        {
            parent[i] = i;
        }

        for (var i = 0; i < clusters.Count; i++)
        {
            var bestDistance = double.MaxValue;
            var bestIndex = -1;
            for (var j = 0; j < i; j++)
            {
                // Only roots are candidates, and a root j < i was settled before i. Every parent
                // therefore points straight at a root, and no chains form.
                if (parent[j] != j || !CanMerge(neutral[i], saturations[i], values[i], hues[i], neutral[j], saturations[j], values[j], hues[j]))
                {
                    continue;
                }

                // Distance uses value and the hue sine and cosine scaled by chroma, so hues with
                // equal sine, such as 30 and 150 degrees, still differ on the cosine term.
                var distance = Math.Pow(values[i] - values[j], 2.0) + Math.Pow((values[i] * saturations[i] * Math.Sin(hues[i] * 3.1415926535897931 / 180.0)) - (values[j] * saturations[j] * Math.Sin(hues[j] * 3.1415926535897931 / 180.0)), 2.0)
                    + Math.Pow((values[i] * saturations[i] * Math.Cos(hues[i] * 3.1415926535897931 / 180.0)) - (values[j] * saturations[j] * Math.Cos(hues[j] * 3.1415926535897931 / 180.0)), 2.0);
                // Example: value 1 and saturation 1 at hues 0 and 180 give 0 + 0 + (1 - (-1))
                // squared, a distance of 4.
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    bestIndex = j;
                }
            }

            if (bestIndex != -1)
            {
                parent[i] = bestIndex;
            }
        }

        var merged = new ColorCluster[clusters.Count];
        for (var i = 0; i < clusters.Count; i++)
        {
            if (parent[i] == i)
            {
                merged[i] = new ColorCluster
                {
                    active = true,
                    objix = objectIndex
                };
            }

            // Since parent[i] is never greater than i, the root's new cluster already exists when
            // a member is absorbed into it.
            AbsorbCluster(merged[parent[i]], clusters[i]);
        }

        var mergedClusters = new List<ColorCluster>();
        for (var i = 0; i < clusters.Count; i++)
        {
            if (parent[i] == i)
            {
                mergedClusters.Add(merged[i]);
            }
        }

        return mergedClusters;
    }

    /// <summary>
    /// Links clusters sharing the same groupKeys entry whose mean centres differ by under 30% of the
    /// width and 20% of the height, then absorbs each connected group into one cluster.
    /// </summary>
    private static List<ColorCluster> GroupNearbyClusters(List<ColorCluster> clusters, List<int> groupKeys, int objectWidth, int objectHeight, int objix)
    {
        var count = clusters.Count;
        var adjacencyMatrix = new bool[count, count];
        for (var i = 0; i < count; i++)
        {
            for (var j = i + 1; j < count; j++)
            {
                if (groupKeys[i] == groupKeys[j] && Math.Abs((clusters[i].x1 / clusters[i].clpix.Count) - (clusters[j].x1 / clusters[j].clpix.Count)) < (objectWidth * 0.3) && Math.Abs((clusters[i].y1 / clusters[i].clpix.Count) - (clusters[j].y1 / clusters[j].clpix.Count)) < (objectHeight * 0.2))
                {
                    adjacencyMatrix[j, i] = adjacencyMatrix[i, j] = true;
                }
            }
        }

        var groups = new List<ColorCluster>();
        var visited = new bool[count];
        // Every unvisited index starts a group, so an unlinked cluster stays alone. Links chain:
        // if A is near B and B is near C, all three join even when A and C are far apart.
        for (var k = 0; k < count; k++)
        {
            if (!visited[k])
            {
                var cluster = new ColorCluster
                {
                    active = true,
                    objix = objix
                };
                CollectGroup(k, visited, adjacencyMatrix, cluster, clusters);
                groups.Add(cluster);
            }
        }
        return groups;
    }

    public static List<ColorCluster> AnalyzeColorRegions(byte[] image, byte[,] mask, int stride, int width, int height, int objectIndex, Rect bounds)
    {
        // Splitting first gives each connected patch its own colour. Merging can join patches that
        // do not touch, so the second split restores one connected region per cluster before stats
        // are computed.
        var clusters = SegmentByHueAndValue(image, mask, stride, width, height, objectIndex, bounds);
        clusters = SplitIntoConnectedClusters(width, height, clusters, objectIndex, image, stride);
        clusters = MergeSimilarClusters(clusters, width, height, objectIndex);
        clusters = SplitIntoConnectedClusters(width, height, clusters, objectIndex, image, stride);
        foreach (var cluster in clusters)
        {
            ColorClusterAnalyzer2.ComputeClusterStats(cluster);
        }

        return clusters;
    }

    /// <summary>
    /// Both ends are inclusive. When start exceeds end, the range wraps past 359, so start 350 and
    /// end 10 accept 355 and 5 but not 180.
    /// </summary>
    private static bool IsHueInRange(int hue, int start, int end, int period)
    {
        if (start <= end)
        {
            return hue >= start && hue <= end;
        }

        return hue >= start || hue <= end;
    }

    /// <summary>
    /// Breadth-first fill over the four side neighbours that share the seed's label. Pixels are
    /// marked visited when queued, so each is queued once, and the shared grid keeps the caller
    /// from seeding this patch again.
    /// </summary>
    private static ColorCluster FloodFillCluster(int startX, int startY, int[,] labels, bool[,] visited, int objectIndex, byte[] image, int width, int height, int stride)
    {
        var cluster = new ColorCluster
        {
            active = true,
            objix = objectIndex
        };
        var offsetsX = new[] { 0, 1, 0, -1 };
        var offsetsY = new[] { 1, 0, -1, 0 };
        var queue = new Queue<Point>();
        queue.Enqueue(new Point(startX, startY));
        visited[startX, startY] = true;
        var label = labels[startX, startY];
        while (queue.Count > 0)
        {
            var point = queue.Dequeue();
            ColorClusterAnalyzer2.AddPixelToCluster(cluster, point.X, point.Y, image, stride);
            for (var j = 0; j < 4; j++)
            {
                var nextX = point.X + offsetsX[j];
                var nextY = point.Y + offsetsY[j];
                if (nextX >= 0 && nextX < width && nextY >= 0 && nextY < height && !visited[nextX, nextY] && labels[nextX, nextY] == label)
                {
                    visited[nextX, nextY] = true;
                    queue.Enqueue(new Point(nextX, nextY));
                }
            }
        }

        return cluster;
    }

    /// <summary>
    /// Depth-first walk that absorbs every cluster reachable from index. Marking a cluster visited
    /// before recursing stops cycles from revisiting it.
    /// </summary>
    private static void CollectGroup(int index, bool[] visited, bool[,] adjacencyMatrix, ColorCluster currentGroup, List<ColorCluster> allClusters)
    {
        visited[index] = true;
        AbsorbCluster(currentGroup, allClusters[index]);

        for (int i = 0; i < visited.Length; i++)
        {
            if (!visited[i] && adjacencyMatrix[index, i])
            {
                CollectGroup(i, visited, adjacencyMatrix, currentGroup, allClusters);
            }
        }
    }
}
