/*
 * Splits the pixels whose mask value in data is 1 into ColorCluster regions, in an image with
 * three bytes per pixel stored blue, green, red, and then merges or splits those regions. Region
 * growing adds pixels through AddPixel, which fills each cluster's pixel list and its coordinate
 * and colour sums. FinalizeCluster then turns those sums into means and a bounding box, so it must
 * run after every pixel is added. Adjacent clusters are merged by closeness of colour
 * (MergeByColor) or by the share of their common border that reaches a threshold in a second image
 * (MergeByBorder); MergeByBorder relies on the per-group sub-cluster lists that MergeByColor
 * returns. SplitByProjection and SplitByBrightness instead cut the whole mask into an upper and a
 * lower band at one chosen row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.Analysis;
using System.Drawing;

public class ColorSegmenter
{
    /// <summary>
    /// Reads three consecutive bytes starting at width * depth + x * 3 and passes them, in storage
    /// order, as the red, green and blue of an opaque Color.
    /// </summary>
    static private Color GetPixelColor(byte[] pRGB, int x, int width, int depth)
    {
        return Color.FromArgb(255, pRGB[width * depth + x * 3], pRGB[width * depth + x * 3 + 1], pRGB[width * depth + x * 3 + 2]);
    }
    
    /// <summary>
    /// Hue comes from Color.GetHue in degrees. Saturation is 1 - min/max, and is forced to 0 for
    /// black so there is no division by zero. Value is max/255. Example: (200, 100, 50) gives max
    /// 200 and min 50, so S = 1 - 0.25 = 0.75 and V = 200/255 ≈ 0.78.
    /// </summary>
    public static void ColorToHsv(Color c, out double H, out double S, out double V)
    {
        int E = Math.Max(c.R, Math.Max(c.G, c.B));
        int J = Math.Min(c.R, Math.Min(c.G, c.B));
        H = c.GetHue();
        S = E == 0 ? 0 : 1 - 1.0 * J / E;
        V = ((double)E) / 255;
    }

    public static bool IsColored(byte r, byte g, byte b)
    {
        // Only the IsColored flag of ColorClassifier's result is used.
        return ColorClassifier.Classify(r, g, b).IsColored;
    }

    /// <summary>
    /// Определяет яркие пятна цвета внутри кластера
    /// </summary>
    static private void DetectColorSpots(ColorCluster cluster, int width, byte[] pRGB)
    {
        // Counters of pixels that carry exactly one colour flag. Each is paired with a slot in
        // centers: 0 cyan, 1 green, 2 blue, 3 purple, 4 red, 5 yellow.
        int redCount = 0;
        int greenCount = 0;
        int blueCount = 0;
        int purpurCount = 0;
        int yellowCount = 0;
        int cyanCount = 0;

        // Each slot first accumulates coordinate sums and is turned into an average below only
        // when its colour passes the share test.
        SpotAccumulator[] centers = new SpotAccumulator[6];
        for (int i = 0; i < cluster.clpix.Count; ++i)
        {
            int x = cluster.clpix[i].X;
            int y = cluster.clpix[i].Y;
            // Rows are width * 3 bytes long; the third byte of the pixel is handed to Classify as
            // its first argument.
            byte blue = pRGB[y * width * 3 + x * 3];
            byte green = pRGB[y * width * 3 + x * 3 + 1];
            ColorClassification pnt = ColorConverter.Classify(pRGB[y * width * 3 + x * 3 + 2], green, blue);

            // Counts how many colour flags this pixel has, so that pixels claimed by several hues
            // can be left out.
            int colorCount = 0;

            if (pnt.IsRed)
            {
                colorCount++;
            }

            if (pnt.IsGreen)
            {
                colorCount++;
            }

            if (pnt.IsPurple)
            {
                colorCount++;
            }

            if (pnt.IsCyan)
            {
                colorCount++;
            }

            if (pnt.IsYellow)
            {
                colorCount++;
            }

            if (pnt.IsBlue)
            {
                colorCount++;
            }

            // Only unambiguous pixels feed the counters and centre sums; a pixel flagged both red
            // and yellow adds to neither.
            if (colorCount == 1)
            {
                if (pnt.IsGreen)
                {
                    greenCount ++;
                    centers[1].X += x;
                    centers[1].Y += y;
                }

                if (pnt.IsBlue)
                {
                    blueCount++;
                    centers[2].X += x;
                    centers[2].Y += y;
                }

                if (pnt.IsPurple)
                {
                    purpurCount++;
                    centers[3].X += x;
                    centers[3].Y += y;
                }

                if (pnt.IsRed)
                {
                    redCount ++;

                    centers[4].X += x;
                    centers[4].Y += y;
                }

                if (pnt.IsYellow)
                {
                    yellowCount++;
                    centers[5].X += x;
                    centers[5].Y += y;
                }

                if (pnt.IsCyan)
                {
                    cyanCount ++;
                    centers[0].X += x;
                    centers[0].Y += y;
                }
            }
        }

        // A colour is set on the cluster when its unambiguous pixels exceed 10% of the cluster,
        // and its sum becomes a mean position. Example: 30 cyan pixels out of 200 gives 0.15, so
        // Cyan is set and the centre is sum/30; exactly 20 gives 0.1, which is not above the
        // limit.
        if (cyanCount * 1.0 / cluster.clpix.Count > 0.1)
        {
            cluster.Color |= ClusterColor.Cyan;

            centers[0].X /= cyanCount;
            centers[0].Y /= cyanCount;
        }

        // Green needs a larger share than the other colours: 50 of 200 pixels (0.25) is rejected,
        // 51 is accepted.
        if (greenCount * 1.0 / cluster.clpix.Count > 0.25)
        {
            cluster.Color |= ClusterColor.Green;

            centers[1].X /= greenCount;
            centers[1].Y /= greenCount;
        }

        if (blueCount * 1.0 / cluster.clpix.Count > 0.1)
        {
            cluster.Color |= ClusterColor.Blue;

            centers[2].X /= blueCount;
            centers[2].Y /= blueCount;
        }

        if (purpurCount * 1.0 / cluster.clpix.Count > 0.1)
        {
            cluster.Color |= ClusterColor.Purpur;

            centers[3].X /= purpurCount;
            centers[3].Y /= purpurCount;
        }

        if (redCount * 1.0 / cluster.clpix.Count > 0.1)
        {
            cluster.Color |= ClusterColor.Red;

            centers[4].X /= redCount;
            centers[4].Y /= redCount;
        }

        if (yellowCount * 1.0 / cluster.clpix.Count > 0.1)
        {
            cluster.Color |= ClusterColor.Yellow;

            centers[5].X /= yellowCount;
            centers[5].Y /= yellowCount;
        }

        // All six slots are copied, so slots for colours that were not set still hold their raw
        // coordinate sums, or zero.
        Array.Copy(centers, cluster.ColorSpotCenters, 6);
    }

    public static void FinalizeCluster(ColorCluster cluster)
    {
        // Means are the accumulated sums divided by the pixel count, so the sums must already
        // match clpix, as AddPixel, AddSums and the merge code keep them.
        cluster.sx = cluster.x1 / cluster.clpix.Count;
        cluster.sy = cluster.y1 / cluster.clpix.Count;
        cluster.sr = cluster.r1 / cluster.clpix.Count;
        cluster.sg = cluster.g1 / cluster.clpix.Count;
        cluster.sb = cluster.b1 / cluster.clpix.Count;

        int count = cluster.clpix.Count;
        // The bounding box starts from 0 for the maxima and int.MaxValue for the minima and is
        // narrowed by each pixel.
        double xmax = 0;
        double ymax = 0;
        double xmin = int.MaxValue;
        double ymin = int.MaxValue;

        for (int i = 0; i < count; i++)
        {
            double x = cluster.clpix[i].X;
            double y = cluster.clpix[i].Y;

            if (x > xmax)
            {
                xmax = x;
            }

            if (y > ymax)
            {
                ymax = y;
            }

            if (x < xmin)
            {
                xmin = x;
            }

            if (y < ymin)
            {
                ymin = y;
            }
        }

        cluster.clpixXMax = xmax;
        cluster.clpixYMax = ymax;
        cluster.clpixXMin = xmin;
        cluster.clpixYMin = ymin;
        // Clears any colour flags. DetectColorSpots must therefore run after this, as MergeByColor
        // does.
        cluster.Color = 0;
    }

    /// <summary>
    /// Adds every pixel's coordinates and colour onto the cluster's existing sums without resetting
    /// them, then derives means and the bounding box the same way as FinalizeCluster, except that
    /// Color is left as it is.
    /// </summary>
    public static void AccumulateCluster(ColorCluster cluster, byte[] pRGB, int width)
    {
        int xmax = int.MinValue;
        int xmin = int.MaxValue;

        int ymax = int.MinValue;
        int ymin = int.MaxValue;
        for (int i = 0; i < cluster.clpix.Count; ++i)
        {
            int x = cluster.clpix[i].X;
            int y = cluster.clpix[i].Y;
            cluster.x1 += x;
            cluster.y1 += y;

            // Here width is used as the byte length of a row, like AddPixel's last argument.
            cluster.b1 += pRGB[y * width + x * 3];
            cluster.g1 += pRGB[y * width + x * 3 + 1];
            cluster.r1 += pRGB[y * width + x * 3 + 2];

            if (x > xmax)
            {
                xmax = x;
            }

            if (y > ymax)
            {
                ymax = y;
            }

            if (x < xmin)
            {
                xmin = x;
            }

            if (y < ymin)
            {
                ymin = y;
            }
        }

        cluster.sx = cluster.x1 / cluster.clpix.Count;
        cluster.sy = cluster.y1 / cluster.clpix.Count;
        cluster.sr = cluster.r1 / cluster.clpix.Count;
        cluster.sg = cluster.g1 / cluster.clpix.Count;
        cluster.sb = cluster.b1 / cluster.clpix.Count;
        cluster.clpixXMax = xmax;
        cluster.clpixXMin = xmin;
        cluster.clpixYMax = ymax;
        cluster.clpixYMin = ymin;
    }

    static public void MergeByColor(List<ColorCluster> clusters, int width, int height, int depth, byte[] pRGB, out List<List<ColorCluster>> subClusters)
    {
        while (true)
        {
            // Removes inactive clusters from the caller's list in place, one per pass, until none
            // remain.
            ColorCluster cl = (from c in clusters where !c.active select c).FirstOrDefault();
            if (cl == null)
            {
                break;
            }

            clusters.Remove(cl);
        }

        // Массив с номерами кластеров, привязанных к каждому пикселю
        int[,] data = new int[width, height];

        // Заполнение массива
        for (int count = 0; count < clusters.Count; ++count)
        {
            for (int i = 0; i < clusters[count].clpix.Count; ++i)
            {
                data[clusters[count].clpix[i].X,
                     clusters[count].clpix[i].Y] = count + 1;
            }
        }

        // Таблица смежности кластеров
        int[,] graph = new int[clusters.Count, clusters.Count];

        // Проход по массиву
        for (int x = 0; x < width; ++x)
        {
            for (int y = 0; y < height; ++y)
            {
                if (data[x, y] > 0)
                {
                    // Проверка конкретного пикселя на смежность той или иной точке
                    for (int i = -1; i <= 1; ++i)
                    {
                        for (int j = -1; j <= 1; ++j)
                        {
                            // Only the four direct neighbours are checked, since diagonals have
                            // |i| + |j| = 2.
                            if (Math.Abs(i) + Math.Abs(j) == 1)
                            {
                                int u = x + i;
                                int v = y + j;

                                if (u >= 0 && v >= 0 && u < width && v < height)
                                {
                                    if (data[u, v] > 0 && data[x, y] != data[u, v])
                                    {
                                        graph[data[x, y] - 1, data[u, v] - 1]++;
                                        graph[data[u, v] - 1, data[x, y] - 1]++;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        // Создание массивов средних цветов кластеров для их сравнения
        int[] cids = new int[clusters.Count];
        double[] reds = new double[clusters.Count];
        double[] greens = new double[clusters.Count];
        double[] blues = new double[clusters.Count];
        double[] counts = new double[clusters.Count];
        for (int i = 0; i < cids.Length; ++i)
        {
            cids[i] = i;
            reds[i] = clusters[i].r1;
            greens[i] = clusters[i].g1;
            blues[i] = clusters[i].b1;
            counts[i] = clusters[i].clpix.Count;
        }
        // Starting colour of each group, taken from its single cluster; it is recomputed for the
        // surviving group after each merge.
        Color[] clustersColors = new Color[clusters.Count];
        for (int i = 0; i < cids.Length; ++i)
        {
            clustersColors[i] = ColorClusterer.GetClusterColor((new[] {clusters[i]}).ToList());
        }

        while (true)
        {
            // Объединение кластеров, удовлетворяющих параметрам

            double leftBound = double.MaxValue;
            int maxEdge = int.MinValue;
            int bestLeftCluster = -1;
            int bestRightCluster = -1;
            // Finds the touching pair of different groups whose group colours are closest. Contact
            // is judged per original cluster pair, but colours are per group.
            for (int i = 0; i < clusters.Count; ++i)
            {
                for (int j = i + 1; j < clusters.Count; ++j)
                {
                    if (cids[j] != cids[i])
                    {
                        if (graph[i, j] > 0)
                        {
                            double distance = ColorClassifier.Distance(clustersColors[cids[i]].R, clustersColors[cids[i]].G, clustersColors[cids[i]].B,
                                clustersColors[cids[j]].R, clustersColors[cids[j]].G, clustersColors[cids[j]].B);
                            // && binds tighter than ||, so a pair wins if it is strictly closer,
                            // or if it is within 0.1 of the best so far and has a longer contact.
                            // Example: a pair at 0.50 with contact 4, then a pair at 0.55 with
                            // contact 10, gives the second pair, and the bound becomes 0.55.
                            if (distance < leftBound ||
                                Math.Abs(distance - leftBound) < 0.1
                                && graph[i, j] > maxEdge)
                            {
                                leftBound = distance;
                                maxEdge = graph[i, j];
                                bestLeftCluster = cids[i];
                                bestRightCluster = cids[j];
                            }
                        }
                    }
                }
            }

            // Merging stops when the closest pair is 0.9 or more apart, or when no touching pair
            // of different groups is left and leftBound is still double.MaxValue.
            if (leftBound < 0.9)
            {
                reds[bestLeftCluster] += reds[bestRightCluster];
                greens[bestLeftCluster] += greens[bestRightCluster];
                blues[bestLeftCluster] += blues[bestRightCluster];
                counts[bestLeftCluster] += counts[bestRightCluster];
                // The right group is relabelled into the left one, so the left representative
                // stays a root.
                for (int i = 0; i < cids.Length; ++i)
                {
                    if (cids[i] == bestRightCluster)
                    {
                        cids[i] = bestLeftCluster;
                    }
                }

                List<ColorCluster> uchng = new List<ColorCluster>();

                for (int i = 0; i < cids.Length; ++i)
                {
                    if (cids[i] == bestLeftCluster)
                    {
                        uchng.Add(clusters[i]);
                    }
                }

                // The merged group's colour is recomputed from all its original clusters together,
                // not averaged from the two previous colours.
                clustersColors[bestLeftCluster] = ColorClusterer.GetClusterColor(uchng);
            }
            else
            {
                // Объединение закончено
                break;
            }
        }
        // Формирование массива объединённых кластеров
        List<ColorCluster> groups = new List<ColorCluster>();
        // For each root, a new active cluster is built from the members' sums and copies of their
        // pixels. subClusters receives the original members in the same order as the new clusters.
        subClusters = new List<List<ColorCluster>>();
        for (int i = 0; i < cids.Length; ++i)
        {
            if (cids[i] == i)
            {
                ColorCluster cluster = new ColorCluster();
                cluster.active = true;
                // objix is taken from the first input cluster; the loop only reaches here when the
                // list is not empty.
                cluster.objix = clusters[0].objix;
                List<ColorCluster> list = new List<ColorCluster>();
                for (int j = 0; j < cids.Length; ++j)
                {
                    if (cids[j] == i)
                    {
                        cluster.x1 += clusters[j].x1;
                        cluster.y1 += clusters[j].y1;
                        cluster.r1 += clusters[j].r1;
                        cluster.g1 += clusters[j].g1;
                        cluster.b1 += clusters[j].b1;

                        list.Add(clusters[j]);
                    }
                }
                for (int j = 0; j < cids.Length; ++j)
                {
                    if (cids[j] == i)
                    {
                        cluster.clpix.AddRange(from pix in clusters[j].clpix
                            select new PixelPoint(pix.X, pix.Y));
                    }
                }

                // FinalizeCluster resets Color, so DetectColorSpots has to follow it to set the
                // flags.
                FinalizeCluster(cluster);

                DetectColorSpots(cluster, width, pRGB);

                groups.Add(cluster);
                subClusters.Add(list);
            }
        }

        // The caller's list is refilled in place with the merged clusters.
        clusters.Clear();
        clusters.AddRange(groups);
    }

    static public void ComputeBrightestColor(ColorCluster cluster, byte[] pRGB, int width)
    {
        // An empty list of samples; each sample holds a pixel's R, G and B and, as its Value, its
        // largest channel.
        List<ColorSample<byte, byte, byte, byte>> colors = (new [] {new ColorSample<byte, byte, byte, byte>(0, 0, 0 ,0)}).ToList();
        colors.Clear();
        for (int i = 0; i < cluster.clpix.Count; i++)
        {
            int x = cluster.clpix[i].X;
            int y = cluster.clpix[i].Y;

            // As in AccumulateCluster, width is the byte length of a row here.
            byte B = pRGB[y * width + x * 3], G = pRGB[y * width + x * 3 + 1], R = pRGB[y * width + x * 3 + 2];

            colors.Add(new ColorSample<byte, byte, byte, byte>(R, G, B, Math.Max(B, Math.Max(G, R))));
        }

        // Sorts by largest channel, brightest first.
        colors = (from sample in colors orderby sample.Value select sample).Reverse().ToList();

        // Averages the brightest quarter, with at least one pixel: 10 pixels use 2 and 3 pixels
        // use 1. An empty cluster sums nothing and gets zero means.
        int num_good = Math.Max(1, colors.Count / 4);

        int sumR = colors.Take(num_good).Sum(c => c.R);
        int sumG = colors.Take(num_good).Sum(c => c.G);
        int sumB = colors.Take(num_good).Sum(c => c.B);

        // Overwrites the mean colour that FinalizeCluster set with this brightest-quarter average.
        cluster.sr = (sumR * 1.0) / num_good;
        cluster.sg = (sumG * 1.0) / num_good;
        cluster.sb = (sumB * 1.0) / num_good;

    }

    static private ColorCluster GrowClusterHsv(int x, int y, int width, int height, byte[] pRGB, byte[,] data, bool[,] tags, int objix)
    {
        // Breadth-first flood fill: points is used as a FIFO queue. A pixel is tagged when it is
        // queued, so it is never queued twice. tags is shared by all seeds in one segmentation, so
        // a pixel joins only one cluster.
        List<Point> points = new List<Point>();
        ColorCluster cluster = new ColorCluster();
        cluster.objix = objix;
        cluster.active = true;
        
        points.Add(new Point(x, y));
        tags[x, y] = true;

        while (points.Count > 0)
        {
            Point current = points[0];
            AddPixel(cluster, current.X, current.Y, pRGB, width * 3);

            points.RemoveAt(0);

            byte B = pRGB[current.Y * width * 3 + current.X * 3], G = pRGB[current.Y * width * 3 + current.X * 3 + 1], R = pRGB[current.Y * width * 3 + current.X * 3 + 2];

            double H, S, V;
            // The current pixel's HSV is the reference for its neighbours, so colour may drift
            // gradually along a chain of pixels.
            ColorConverter.RgbToHsv(R, G, B, out H, out S, out V);

            bool grayscale = ColorConverter.IsGrayscale(R, G, B);

            // All eight neighbours are considered that lie inside the image, are in the mask and
            // are not yet tagged.
            for (int i = -1; i <= 1; ++i)
            {
                for (int j = -1; j <= 1; ++j)
                {
                    if (i != 0 || j != 0)
                    {
                        int u = current.X + i, v = current.Y + j;
                        if (u >= 0 && v >= 0 && u < width && v < height)
                        {
                            if (data[u, v] == 1 && !tags[u, v])
                            {
                                byte Br = pRGB[v * width * 3 + u * 3], Gr = pRGB[v * width * 3 + u * 3 + 1], Rr = pRGB[v * width * 3 + u * 3 + 2];

                                bool ch_grayscale = ColorConverter.IsGrayscale(Rr, Gr, Br);

                                bool flag = false;
                                // When neither pixel is grey, the neighbour is accepted without
                                // any hue test. HSV closeness is required only when at least one
                                // of the two is grey.
                                if (grayscale == false && ch_grayscale == false)
                                {
                                    flag = true;
                                }
                                else
                                {
                                    double H1, S1, V1;
                                    ColorConverter.RgbToHsv(Rr, Gr, Br, out H1, out S1, out V1);
                                    // Hue distance wraps around 360: H = 355 and H1 = 5 differ by
                                    // 350, and 360 - 350 = 10 < 15, so they count as close.
                                    if ((Math.Abs(H1 - H) < 15 || 360 - Math.Abs(H1 - H) < 15))
                                    {
                                        if (Math.Abs(V - V1) < 0.15 && Math.Abs(S - S1) < 0.15)
                                        {
                                            flag = true;
                                        }
                                    }
                                }

                                if (flag)
                                {
                                    tags[u, v] = true;
                                    points.Add(new Point(u, v));


                                }
                            }
                        }
                    }
                }
            }
        }

        return cluster;
    }

    static public List<ColorCluster> SegmentByHsv(byte[] pRGB, byte[,] data, int width, int height, int objix)
    {
        // Scans column by column; every mask pixel not yet claimed seeds a new cluster, which is
        // finalized straight away.
        List<ColorCluster> clusters = new List<ColorCluster>();
        bool[,] tags = new bool[width, height];

        for (int i = 0; i < width; ++i)
        {
            for (int j = 0; j < height; ++j)
            {
                if (data[i, j] == 1 && !tags[i, j])
                {
                    clusters.Add(GrowClusterHsv(i, j, width, height, pRGB, data, tags, objix));
                    FinalizeCluster(clusters[clusters.Count - 1]);
                }
            }
        }

        return clusters;
    }

    static public List<ColorCluster> SegmentByMatcher(byte[] pRGB, byte[,] data, int width, int height, int objix)
    {
        // Same scan as SegmentByHsv, but growth is decided by one ColorMatcher that GrowCluster
        // re-primes for each seed.
        List<ColorCluster> clusters = new List<ColorCluster>();
        bool[,] tags = new bool[width, height];

        ColorMatcher chroma = new ColorMatcher();

        for (int i = 0; i < width; ++i)
        {
            for (int j = 0; j < height; ++j)
            {
                if (data[i, j] == 1 && !tags[i, j])
                {
                    clusters.Add(GrowCluster(i, j, width, height, pRGB, data, tags, objix, chroma));
                    FinalizeCluster(clusters[clusters.Count - 1]);
                }
            }
        }

        return clusters;
    }

    /// <summary>
    /// Разбивает объект на кластеры и присоединяет мелкие внутренние кластеры к единственному соседу
    /// </summary>
    static public List<ColorCluster> SegmentAndMergeSmall(byte[] pRGB, byte[,] data, int width, int height, int objix)
    {
        // Clusters are only accumulated here; FinalizeCluster runs after the small ones have been
        // absorbed.
        List<ColorCluster> clusters = new List<ColorCluster>();
        bool[,] tags = new bool[width, height];

        AdaptiveColorMatcher chroma = new AdaptiveColorMatcher();

        for (int i = 0; i < width; ++i)
        {
            for (int j = 0; j < height; ++j)
            {
                if (data[i, j] == 1 && !tags[i, j])
                {
                    clusters.Add(GrowCluster(i, j, width, height, pRGB, data, tags, objix, chroma));
                }
            }
        }

        // Sorting by size, largest first, makes lower indices belong to larger clusters. This
        // decides which cluster becomes a component's root below.
        clusters = (from c in clusters orderby c.clpix.Count select c).Reverse().ToList();

        if (clusters.Count == 1)
        {
            FinalizeCluster(clusters[0]);
            return clusters;
        }

        // Массив с номерами кластеров, привязанных к каждому пикселю
        int[,] owners = new int[width, height];
        for (int n = 0; n < clusters.Count; ++n)
        {
            ColorCluster cluster = clusters[n];
            for (int k = 0; k < cluster.clpix.Count; ++k)
            {
                owners[cluster.clpix[k].X, cluster.clpix[k].Y] = n + 1;
            }
        }

        // Длина границы каждого кластера с фоном
        int[] outerBorder = new int[clusters.Count];
        for (int x = 0; x < width; ++x)
        {
            for (int y = 0; y < height; ++y)
            {
                if (data[x, y] == 0)
                {
                    for (int i = -1; i <= 1; ++i)
                    {
                        for (int j = -1; j <= 1; ++j)
                        {
                            if (Math.Abs(i) + Math.Abs(j) == 1)
                            {
                                int u = x + i, v = y + j;
                                if (u >= 0 && v >= 0 && u < width && v < height && owners[u, v] > 0)
                                {
                                    outerBorder[owners[u, v] - 1]++;
                                }
                            }
                        }
                    }
                }
            }
        }

        // Точки границ между парами кластеров
        List<Tuple<int, int, int, int>>[,] borders = new List<Tuple<int, int, int, int>>[clusters.Count, clusters.Count];
        for (int x = 0; x < width; ++x)
        {
            for (int y = 0; y < height; ++y)
            {
                if (owners[x, y] > 0)
                {
                    int current = owners[x, y] - 1;
                    for (int i = -1; i <= 1; ++i)
                    {
                        for (int j = -1; j <= 1; ++j)
                        {
                            if (Math.Abs(i) + Math.Abs(j) == 1)
                            {
                                int u = x + i, v = y + j;
                                if (u >= 0 && v >= 0 && u < width && v < height && owners[u, v] > owners[x, y])
                                {
                                    int other = owners[u, v] - 1;
                                    AddBorderPair(current, other, x, y, u, v, borders);
                                }
                            }
                        }
                    }
                }
            }
        }

        // Граф присоединения мелких кластеров
        bool[,] graph = new bool[clusters.Count, clusters.Count];
        // A cluster under 30 pixels that never touches background and borders exactly one other
        // cluster is linked to that neighbour. Example: a 12-pixel speck enclosed by one region
        // joins it, but a speck touching two regions stays separate.
        int minSize = 30;
        for (int n = 0; n < clusters.Count; ++n)
        {
            if (clusters[n].clpix.Count < minSize && outerBorder[n] == 0)
            {
                int neighbours = 0;
                int neighbour = -1;
                for (int k = 0; k < clusters.Count; ++k)
                {
                    // Both orders are checked because a pair is stored only under the lower index
                    // first.
                    if (borders[n, k] != null || borders[k, n] != null)
                    {
                        neighbours++;
                        neighbour = k;
                    }
                }

                if (neighbours == 1)
                {
                    graph[n, neighbour] = graph[neighbour, n] = true;
                }
            }
        }

        // -1 marks a cluster not yet assigned to a component.
        int[] clusterTags = new int[clusters.Count];
        for (int n = 0; n < clusterTags.Length; ++n)
        {
            clusterTags[n] = -1;
        }

        // Scanning upward makes each component's root its lowest index, which after the descending
        // sort is a member with the largest pixel count.
        for (int n = 0; n < clusterTags.Length; ++n)
        {
            if (clusterTags[n] == -1)
            {
                MarkComponent(n, n, graph, clusterTags);
            }
        }

        // Roots take over their members' pixels and sums; members are marked inactive and dropped.
        // Pixels and sums are moved together so FinalizeCluster's division stays consistent.
        for (int n = 0; n < clusterTags.Length; ++n)
        {
            if (clusterTags[n] == n)
            {
                for (int k = 0; k < clusterTags.Length; ++k)
                {
                    if (clusterTags[k] == n && k != n)
                    {
                        for (int p = 0; p < clusters[k].clpix.Count; ++p)
                        {
                            clusters[n].clpix.Add(new PixelPoint(clusters[k].clpix[p].X, clusters[k].clpix[p].Y));
                        }

                        AddSums(clusters[n], clusters[k]);
                    }
                }
            }
            else
            {
                clusters[n].active = false;
            }
        }

        clusters = (from c in clusters where c.active select c).ToList();

        for (int n = 0; n < clusters.Count; ++n)
        {
            FinalizeCluster(clusters[n]);
        }

        return clusters;
    }
    
    /// <summary>
    /// Depth-first labelling: gives the cluster the root's number, then recurses into linked
    /// clusters still at -1.
    /// </summary>
    static private void MarkComponent(int cluster, int root, bool[,] graph, int[] clustersTags)
    {
        clustersTags[cluster] = root;

        for (int i = 0; i < clustersTags.Length; ++i)
        {
            if (graph[cluster, i] == true && clustersTags[i] == -1)
            {
                MarkComponent(i, root, graph, clustersTags);
            }
        }
    }
    
    /// <summary>
    /// Only the sums are added; the caller copies the pixel list separately, and both must be
    /// merged for the means to hold.
    /// </summary>
    static private void AddSums(ColorCluster clust, ColorCluster newpix)
    {
        clust.x1 += newpix.x1;
        clust.y1 += newpix.y1;

        clust.r1 += newpix.r1;
        clust.g1 += newpix.g1;
        clust.b1 += newpix.b1;
    }

    /// <summary>
    /// Creates the list for an ordered cluster pair on first use. Each tuple holds the pixel in the
    /// first cluster and its neighbour in the second.
    /// </summary>
    static private void AddBorderPair(int _i, int _j, int i, int j, int n, int k, List<Tuple<int, int, int, int>>[,] _lists)
    {
        if (_lists[_i, _j] == null)
        {
            _lists[_i, _j] = new List<Tuple<int, int, int, int>>();
        }

        _lists[_i, _j].Add(new Tuple<int, int, int, int>(i, j, n, k));
    }

    static public ColorCluster GrowCluster(int x, int y, int width, int height, byte[] pRGB, byte[,] data, bool[,] tags, int objix, IColorMatcher chroma)
    {
        // Breadth-first growth like GrowClusterHsv, but each candidate is judged by
        // chroma.MatchesColor. The matcher is primed once, with the seed pixel's colour, before
        // growth starts.
        List<Point> points = new List<Point>();
        ColorCluster cluster = new ColorCluster();
        cluster.objix = objix;
        cluster.active = true;


        points.Add(new Point(x, y));
        tags[x, y] = true;

        byte B = pRGB[y * width * 3 + x * 3], G = pRGB[y * width * 3 + x * 3 + 1], R = pRGB[y * width * 3 + x * 3 + 2];
        chroma.SetReference(R, G, B);

        while (points.Count > 0)
        {
            Point current = points[0];
            // width * 3 is passed because AddPixel expects the byte length of a row.
            AddPixel(cluster, current.X, current.Y, pRGB, width * 3);

            points.RemoveAt(0);

			for (int i = -1; i <= 1; ++i)
            {
                for (int j = -1; j <= 1; ++j)
                {
                    if (i != 0 || j != 0)
                    {
                        int u = current.X + i, v = current.Y + j;
                        if (u >= 0 && v >= 0 && u < width && v < height)
                        {
                            // Candidates must be in the mask and not yet claimed by this or an
                            // earlier cluster.
                            if (data[u, v] == 1 && !tags[u, v])
                            {
                                byte Br = pRGB[v * width * 3 + u * 3], Gr = pRGB[v * width * 3 + u * 3 + 1], Rr = pRGB[v * width * 3 + u * 3 + 2];

                                if (chroma.MatchesColor(Br, Gr, Rr))
                                {
                                    tags[u, v] = true;
                                    points.Add(new Point(u, v));
                                }
                            }
                        }
                    }
                }
            }
        }
        return cluster;
    }

    static public void AddPixel(ColorCluster cluster, int x, int y, byte[] pRGB, int width)
    {
        // Appends the pixel and adds its coordinates and colour onto the running sums that
        // FinalizeCluster later averages.
        PixelPoint p;
        p.X = x;
        p.Y = y;
        cluster.clpix.Add(p);
        cluster.x1 += x;
        cluster.y1 += y;

        // width here is the byte length of a row. Example: an image 100 pixels wide has rows of
        // 300 bytes, so pixel (4, 2) starts at 612, with blue at 612, green at 613 and red at 614.
        int ptr = y * width + x * 3;
        cluster.r1 += pRGB[ptr + 2];
        cluster.g1 += pRGB[ptr + 1];
        cluster.b1 += pRGB[ptr];
    }
    
    static public List<ColorCluster> MergeByBorder(List<ColorCluster> clusters, int width, int height, int depth, byte[] pRGB, ref List<List<ColorCluster>> subClusters, byte[] av1, byte av2)
    {
        // Массив с номерами кластеров, привязанных к каждому пикселю
        int[,] data = new int[width, height];
        // Заполнение массива
        for (int count = 0; count < clusters.Count; ++count)
        {
            for (int i = 0; i < clusters[count].clpix.Count; ++i)
            {
                data[clusters[count].clpix[i].X,
                     clusters[count].clpix[i].Y] = count + 1;
            }
        }

        int size = clusters.Count;

        // таблица смежности кластеров
        int[,] graph = new int[size, size];
        // graphCmmf counts only the contacts where either pixel's first byte in av1 (same
        // three-byte layout) reaches av2. graph counts all contacts, each pixel pair adding 2 as
        // in MergeByColor.
        int[,] graphCmmf = new int[size, size];

        // Проход по массиву
        for (int x = 0; x < width; ++x)
        {
            for (int y = 0; y < height; ++y)
            {
                if (data[x, y] > 0)
                {
                    // Проверка конкретного пикселя на смежность той или иной точке
                    for (int i = -1; i <= 1; ++i)
                    {
                        for (int j = -1; j <= 1; ++j)
                        {
                            if (Math.Abs(i) + Math.Abs(j) == 1)
                            {
                                int u = x + i, v = y + j;

                                if (u >= 0 && u < width &&
                                    v >= 0 && v < height)
                                {
                                    if (data[u, v] > 0 && data[x, y] != data[u, v])
                                    {
                                        graph[data[x, y] - 1, data[u, v] - 1]++;
                                        graph[data[u, v] - 1, data[x, y] - 1]++;

                                        if (av1[y * width * 3 + x * 3] >= av2 || av1[v * width * 3 + u * 3] >= av2)
                                        {//если точка хотя бы одного кластера достигает порога ЧММФ
                                            graphCmmf[data[x, y] - 1, data[u, v] - 1]++;
                                            graphCmmf[data[u, v] - 1, data[x, y] - 1]++;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        // Each entry points at its group's root; a root has clusterTags[i] == i.
        int[] clusterTags = new int[size];

        for (int i = 0; i < size; ++i)
        {
            clusterTags[i] = i;
        }

        while (true)
        {
            // Best ratio of threshold contacts to all contacts so far, starting at 0/1 so that any
            // pair with a positive ratio beats it.
            int numBorderCmmf = 0;
            int numBorder = 1;

            int lhs = -1;
            int rhs = -1;

            for (int i = 0; i < size; ++i)
            {
                if (clusterTags[i] == i)
                {
                    for (int j = i + 1; j < size; ++j)
                    {
                        if (clusterTags[j] == j)
                        {
                            int num = 0;
                            int summ = 0;

                            // Sums contacts over all members of both groups, so merged groups are
                            // compared by their whole common border.
                            for (int n = 0; n < size; n++)
                            {
                                if (clusterTags[n] == i)
                                {
                                    for (int k = 0; k < size; k++)
                                    {
                                        if (clusterTags[k] == j)
                                        {
                                            num += graphCmmf[n, k];
                                            summ += graph[n, k];
                                        }
                                    }
                                }
                            }

                            // Compares num/summ with the best ratio by cross-multiplying, which
                            // avoids division. Pairs with no contact give 0 < 0 and never win.
                            if ((numBorderCmmf * summ) < (num * numBorder))
                            {
                                numBorderCmmf = num;
                                numBorder = summ;
                                lhs = clusterTags[i];
                                rhs = clusterTags[j];
                            }
                        }
                    }
                }
            }

            // Stops when no pair has a positive ratio, or when the best is at most 0.15. Example:
            // 8 qualifying contacts out of 40 is 0.2 and merges; 6 of 40 is exactly 0.15 and
            // stops.
            if (lhs == -1 || numBorderCmmf * 1.0 / numBorder <= 0.15)
            {
                break;
            }

            // Since j > i, rhs is always the larger index, so the surviving root keeps
            // clusterTags[lhs] == lhs.
            for (int i = 0; i < size; ++i)
            {
                if (clusterTags[i] == rhs)
                {
                    clusterTags[i] = lhs;
                }
            }
        }

        List<ColorCluster> clustersResult = new List<ColorCluster>();
        List<List<ColorCluster>> subClustersResult = new List<List<ColorCluster>>();

        // The root's input cluster object absorbs its members and is reused in the result.
        // subClusters must be index-aligned with clusters, and the member lists are concatenated.
        for (int i = 0; i < size; ++i)
        {
            if (clusterTags[i] == i) // is root
            {
                List<ColorCluster> subCluster = new List<ColorCluster>();
                subCluster.AddRange(subClusters[i]);
                for (int j = 0; j < size; ++j)
                {
                    if (clusterTags[j] == i && j != i) // is part of this cluster
                    {
                        ColorClusterer.AbsorbCluster(clusters[i], clusters[j]);

                        subCluster.AddRange(subClusters[j]);
                    }
                }

                clustersResult.Add(clusters[i]);
                subClustersResult.Add(subCluster);
            }
        }

        // Replaces the caller's list with one entry per surviving group, in the same order as the
        // returned clusters.
        subClusters = subClustersResult;

        return clustersResult;
    }

    static public List<ColorCluster> SplitByProjection(byte[] pRGB, byte[,] data, int width, int height, int objix, byte[] rgb)
    {
        int temp = 0;
        // Per-row sum of the first byte of each mask pixel in rgb. left and right record the first
        // and last rows that contain mask pixels.
        int[] projection = new int[height];
        int left = -1;
        int right = -1;
        for (int j = 0; j < height; ++j)
        {
            for (int i = 0; i < width; ++i)
            {
                if (data[i, j] == 1)
                {
                    projection[j] += rgb[j * width * 3 + i * 3];
                    right = j;
                    if (left == -1)
                    {
                        left = j;
                    }
                }
            }
        }

        // Starts a three-row window over rows 0 to 2; the image needs at least three rows.
        for (int i = 0; i < 3; ++i)
        {
            temp += projection[i];
        }


        int max = 0;
        int maxPos = -1;

        for (int i = 1; i < height - 2; ++i)
        {
            // After this step temp covers rows i to i + 2, which is why the chosen split row is
            // the middle row, i + 1.
            temp += projection[i + 2] - projection[i - 1];

            if (temp > max)
            {
                // A window counts only if the distance from row i to the last mask row is 30% to
                // 60% of the mask's height. Example: with rows 10 to 110, i = 60 gives 0.5 and is
                // accepted, while i = 30 gives 0.8 and is not.
                double rat = ((right - i) * 1.0) / (right - left);
                if (rat > 0.3 && rat < 0.6)
                {
                    max = temp;
                    maxPos = i + 1;
                }
            }
        }


        // No qualifying window with a positive sum means no split, and null is returned.
        if (max > 0)
        {
            ColorCluster clust1 = new ColorCluster(), clust2 = new ColorCluster();
            clust1.active = clust2.active = true;
            clust1.objix = clust2.objix = objix;

            // Rows up to and including maxPos form the first cluster; the rest form the second.
            for (int i = 0; i <= maxPos; ++i)
            {
                for (int j = 0; j < width; ++j)
                {
                    if (data[j, i] == 1)
                    {
                        AddPixel(clust1, j, i, pRGB, width * 3);
                    }
                }
            }

            for (int i = maxPos + 1; i < height; ++i)
            {
                for (int j = 0; j < width; ++j)
                {
                    if (data[j, i] == 1)
                    {
                        AddPixel(clust2, j, i, pRGB, width * 3);
                    }
                }
            }

            FinalizeCluster(clust1);
            FinalizeCluster(clust2);

            return new List<ColorCluster> { clust1, clust2 };
        }
        return null;
    }

    static public List<ColorCluster> SplitByBrightness(byte[] pRGB, byte[,] data, int width, int height, int objix)
    {
        // As rows are scanned from the top, right counts mask pixels already passed and left
        // counts those remaining. sumL and sumR hold the V totals of those two parts.
        double left = 0;
        double right = 0;

        double sumL = 0;
        double sumR = 0;

        int count = 0;
        int sep = -1;
        double mx = 0;

        for (int x = 0; x < width; ++x)
        {
            for (int y = 0; y < height; ++y)
            {
                if (data[x, y] == 1)
                {
                    ++count;
                    byte B = pRGB[y * width * 3 + x * 3 + 0], G = pRGB[y * width * 3 + x * 3 + 1], R = pRGB[y * width * 3 + x * 3 + 2];
                    double H, S, V;
                    ColorConverter.RgbToHsv(pRGB[y * width * 3 + x * 3 + 2], B, G, out H, out S, out V);
                    // The first pass puts the V total of the whole mask into sumR, so every pixel
                    // starts in the lower part.
                    sumR += V;
                }
            }
        }

        left = count;

        for (int i = 0; i < height; ++i)
        {
            double fLeft = 0;
            int cntPix = 0;

            for (int j = 0; j < width; ++j)
            {
                if (data[j, i] == 1)
                {
                    byte B = pRGB[i * width * 3 + j * 3 + 0], G = pRGB[i * width * 3 + j * 3 + 1], R = pRGB[i * width * 3 + j * 3 + 2];
                    double H, S, V;
                    ColorConverter.RgbToHsv(pRGB[i * width * 3 + j * 3 + 2], B, G, out H, out S, out V);

                    fLeft += V;
                    ++cntPix;
                }
            }

            // Moves this row's pixels and V total from the lower part to the upper part.
            right += cntPix;
            left -= cntPix;

            sumL += fLeft;
            sumR -= fLeft;

            // Keeps the row where the mean V above (this row included) and below differ most,
            // among rows that leave 30% to 60% of the pixels above. The range test runs first, so
            // both parts are non-empty whenever the means are computed.
            if (right / count > 0.3 && right / count < 0.6 && Math.Abs(sumL / right - sumR / left) > mx)
            {
                mx = Math.Abs(sumL / right - sumR / left);
                sep = i;
            }

        }
        // No row in range gives null; an empty mask yields NaN shares, which fail every test.
        if (sep == -1)
            return null;
        ColorCluster cluster1 = new ColorCluster(), cluster2 = new ColorCluster();
        cluster1.active = cluster2.active = true;
        cluster1.objix = cluster2.objix = objix;
        // The cut works like SplitByProjection: rows up to sep form the first cluster and the rest
        // the second, each finalized.
        for (int i = 0; i <= sep; ++i)
        {
            for (int j = 0; j < width; ++j)
            {
                if (data[j, i] == 1)
                {
                    AddPixel(cluster1, j, i, pRGB, width * 3);
                }
            }
        }
        for (int i = sep + 1; i < height; ++i)
        {
            for (int j = 0; j < width; ++j)
            {
                if (data[j, i] == 1)
                {
                    AddPixel(cluster2, j, i, pRGB, width * 3);
                }
            }
        }
        FinalizeCluster(cluster1);
        FinalizeCluster(cluster2);

        return new List<ColorCluster> { cluster1, cluster2 };
    }


}
