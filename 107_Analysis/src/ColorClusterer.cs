/*
 * Turns one moving object's pixels into a short list of colour clusters and then derives
 * size-normalised features for them. ExtractClusters gets raw clusters from ColorClusterer3 and
 * assigns each active one a hue class. It can split one dominant cluster by rows, then sorts by
 * size, sets a representative colour and computes mean position and colour. Finally it drops small
 * or inactive clusters and keeps at most four. ComputeClusterFeatures reads the means x and y that
 * ExtractClusters fills. It measures the object's centroid and colour ranges inside the roi, then
 * rewrites each cluster's coordinates, radius, HSV values and grey flag relative to that object.
 */
using Gardalor.Analysis;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

/// <summary>
/// Holds no state: both public methods are static and work only through ColorCluster fields and
/// their ref and out parameters.
/// </summary>
internal class ColorClusterer
{
    /// <summary>
    /// Выполняет кластеризацию цветов движущегося объекта с фильтрацией шумовых кластеров.
    /// </summary>
    /// <param name="objectIndex">Индекс движущегося объекта.</param>
    /// <param name="clusters">Результирующий список цветовых кластеров (выходной параметр).</param>
    /// <param name="width">Ширина изображения в пикселях.</param>
    /// <param name="height">Высота изображения в пикселях.</param>
    /// <param name="image">Массив данных изображения.</param>
    /// <param name="mask">Маска принадлежности пикселей движущимся объектам.</param>
    /// <param name="split">Флаг дополнительного разбиения преобладающего кластера.</param>
    /// <param name="roi">Область интереса для обработки.</param>
    public static void ExtractClusters(int objectIndex, ref List<ColorCluster> clusters, int width, int height, byte[] image,
        byte[,] mask, bool split, Rect roi)
    {
        // The image is read with a row stride of width * 3, three bytes per pixel with no row
        // padding; the returned list replaces whatever list the caller passed by ref.
        clusters = ColorClusterer3.ExtractColorClusters(image, mask, width * 3, width, height, objectIndex, roi);
        
        // Hue comes from the rounded mean channels sr, sg and sb; inactive clusters keep whatever
        // Hue they already had.
        foreach (var cl in clusters.Where(cl => cl.active))
        {
            cl.Hue = ColorConverter.ClassifyColor(
                (byte)Math.Round(cl.sr),
                (byte)Math.Round(cl.sg),
                (byte)Math.Round(cl.sb));
        }

        // The total counts the pixels of every cluster, active or not, and is the denominator of
        // the dominance area ratio.
        int total = 0;
        for (int j = 0; j < clusters.Count; j++) total += clusters[j].clpix.Count;
        // The extent covers every nonzero byte in the whole mask, not only the bytes of this
        // object index.
        GetMaskExtent(mask, width, height, out int w, out int hgt);
        for (int k = 0; k < clusters.Count; k++)
        {
            // Only the first dominant cluster is handled, because every path below ends in break;
            // for example, a cluster with 70% of the pixels that spans 60% of the width and 85% of
            // the height qualifies.
            if (!IsDominantCluster(clusters[k], w, hgt, total)) continue;
            // A fresh binary mask, indexed [x, y], holds only this cluster's pixels and is what
            // the row splitter sees.
            byte[,] single = new byte[width, height];
            int pixelIndex;
            for (pixelIndex = 0; pixelIndex < clusters[k].clpix.Count; pixelIndex++)
            {
                single[clusters[k].clpix[pixelIndex].X,
                    clusters[k].clpix[pixelIndex].Y] = 1;
            }
            // Without split, the list is left unchanged even when a dominant cluster exists.
            if(!split) break;
            var sub = ColorClusterAnalyzer2.SplitClusterByRow(image, single, width, height, objectIndex);
            // A null result from the splitter keeps the original cluster in place.
            if (sub == null) break;
            // The dominant cluster is replaced by its sub-clusters appended at the end; the break
            // stops iteration over the list just changed.
            clusters.Remove(clusters[k]);
            clusters.AddRange(sub);
            break;
        }
        // This builds a new list sorted from the most pixels to the fewest, which the size
        // thresholds below rely on.
        clusters = clusters.OrderByDescending(cl => cl.clpix.Count).ToList();
        foreach (ColorCluster cluster in clusters)
        {
            // Maxclustercolor is recomputed for every cluster, including inactive ones and any
            // sub-clusters from the split.
            cluster.Maxclustercolor = ColorClusterAnalyzer.ComputePixelColor(cluster, image, width * 3);
        }
        // max1 and max2 track the largest and second-largest pixel counts among active clusters;
        // for example, active counts 500, 120 and 40 give max1 = 500 and max2 = 120.
        int max1 = 0, max2 = 0;
        for(int k = 0; k < clusters.Count; k++)
        {
            ColorCluster cl = clusters[k];

            if (!cl.active) continue;
            if(cl.clpix.Count > max1)
            {
                max2 = max1;
                max1 = cl.clpix.Count;
            }
            else if(cl.clpix.Count > max2)
            {
                max2 = cl.clpix.Count;
            }
        }
        // Means are set before the removal test, so every cluster that survives has x, y, r, g and
        // b filled in.
        for(int k = 0; k < clusters.Count; k++)
        {
            ColorCluster cluster = clusters[k];
            if (cluster.clpix.Count > 0)
            {
                cluster.x = cluster.x1 / cluster.clpix.Count;
                cluster.y = cluster.y1 / cluster.clpix.Count;
                cluster.r = cluster.r1 / cluster.clpix.Count;
                cluster.g = cluster.g1 / cluster.clpix.Count;
                cluster.b = cluster.b1 / cluster.clpix.Count;
            }
            // With max1 = 500 and max2 = 120, a cluster needs at least 50 pixels (0.1 * 500) and
            // 24 pixels (0.2 * 120), so a 40-pixel cluster is removed; with a single active
            // cluster max2 is 0 and only the other tests apply.
            if (!cluster.active || cluster.clpix.Count < 3 || cluster.clpix.Count < 0.1 * max1 ||
                cluster.clpix.Count < 0.2 * max2)
            {
                clusters.RemoveAt(k);
                // Stepping k back compensates for RemoveAt shifting the next element into slot k,
                // so that element is not skipped.
                k--;
            }
        }
        // The list is capped at four by repeatedly removing the smallest cluster; the strict
        // comparison removes the earliest of equally small clusters.
        int toLeave = 4;
        while(clusters.Count > toLeave)
        {
            int min = 0;
            for(int k = 0; k < clusters.Count; k++)
            {
                if(clusters[min].clpix.Count > clusters[k].clpix.Count)
                {
                    min = k;
                }
            }
            clusters.RemoveAt(min);
        }
    }

    /// <summary>
    /// Вычисляет характеристики цветовых кластеров объекта: масштабированные координаты, радиус, цветовые метрики и диапазоны яркости и цвета.
    /// </summary>
    /// <param name="clusters">Список цветовых кластеров.</param>
    /// <param name="objectIndex">Индекс объекта, кластеры которого обрабатываются.</param>
    /// <param name="width">Ширина изображения в пикселях.</param>
    /// <param name="height">Высота изображения в пикселях.</param>
    /// <param name="image">Массив данных изображения.</param>
    /// <param name="mask">Маска объекта (1 — пиксель принадлежит объекту).</param>
    /// <param name="stride">Длина строки изображения в байтах.</param>
    /// <param name="roi">Область интереса для анализа.</param>
    public static void ComputeClusterFeatures(List<ColorCluster> clusters, int objectIndex, int width, int height, byte[] image, byte[,] mask, int stride, Rect roi)
    {
        // The roi bounds are truncated to integers, and the loops below treat Right and Bottom as
        // exclusive.
        var left = (int)roi.Left;
        var right = (int)roi.Right;
        var top = (int)roi.Top;
        var bottom = (int)roi.Bottom;
        double sumX = 0;
        double sumY = 0;
        int count = 0;
        // Minima start at 255 and maxima at 0, so the first masked pixel sets both.
        double minYBPerCluster = 255;
        double maxYBPerCluster = 0;
        byte minRPerCluster = 255;
        byte maxRPerCluster = 0;
        byte minGPerCluster = 255;
        byte maxGPerCluster = 0;
        byte minBPerCluster = 255;
        byte maxBPerCluster = 0;
        // The first pass scans only the roi and only mask values exactly 1; it gathers one
        // centroid and one set of ranges for the whole object, not for each cluster.
        for (int m = top; m < bottom; m++)
        {
            for (int n = left; n < right; n++)
            {
                if (mask[n, m] == 1)
                {
                    // The three bytes at each offset are read in order as rr, gg and bb.
                    int offset = m * stride + n * 3;
                    byte rr = image[offset];
                    byte gg = image[offset + 1];
                    byte bb = image[offset + 2];
                    // This is the BT.601 luma weighting; pure (255, 0, 0) gives 76.245.
                    double lum = rr * 0.299 + gg * 0.587 + bb * 0.114;
                    if (lum < minYBPerCluster)
                        minYBPerCluster = lum;
                    if (lum > maxYBPerCluster)
                        maxYBPerCluster = lum;
                    if (rr < minRPerCluster)
                        minRPerCluster = rr;
                    if(rr > maxRPerCluster)
                        maxRPerCluster = rr;
                    if (gg < minGPerCluster)
                        minGPerCluster = gg;
                    if (gg > maxGPerCluster)
                        maxGPerCluster = gg;
                    if (bb < minBPerCluster)
                        minBPerCluster = bb;
                    if (bb > maxBPerCluster)
                        maxBPerCluster = bb;
                    sumX += n;
                    sumY += m;
                    count++;
                }
            }
        }
        // With no masked pixel in the roi the method returns early, leaving the clusters untouched
        // and avoiding division by zero.
        if (count == 0) return;
        double cx = sumX / count;
        double cy = sumY / count;
        // Offsets are scaled by 1 / sqrt(object pixel count): 400 pixels gives 0.05, so a cluster
        // centred 20 pixels right of the centroid gets sx = 1, whatever the object's size.
        double invSqrtN = 1.0 / Math.Sqrt(count);        
        
        double localMxdx = 0;
        double localMxdy = 0;
        double dx2 = 0;
        double dy2 = 0;

        // This total spans every cluster in the list, including clusters of other objects, and is
        // the denominator of sn.
        int totalPixels = clusters.Sum(cl => cl.clpix.Count);
        for (int m = 0; m < clusters.Count; m++)
        {
            ColorCluster cluster = clusters[m];
            // Only clusters belonging to the requested object are updated.
            if (cluster.objix != objectIndex) continue;
            double localDr = 0;
            cluster.clpixXMin = double.MaxValue;
            cluster.clpixXMax = 0.0;
            cluster.clpixYMin = double.MaxValue;
            cluster.clpixYMax = 0.0;
            int pixelIndex = 0;
            // At most the first 50000 pixels are visited, which bounds the cost for very large
            // clusters.
            while (pixelIndex < cluster.clpix.Count && pixelIndex < 50000)
            {
                double x = cluster.clpix[pixelIndex].X;
                double y = cluster.clpix[pixelIndex].Y;
                // Offsets are taken from the mean position that ExtractClusters stored, and made
                // absolute by hand.
                dx2 = x - cluster.x;
                if (dx2 < 0.0)
                    dx2 = -dx2;
                dy2 = y - cluster.y;
                if (dy2 < 0.0)
                    dy2 = -dy2;
                // The summed Euclidean distances, divided by the pixel count below, give the mean
                // radius rad.
                localDr += Math.Sqrt(dx2 * dx2 + dy2 * dy2);
                localMxdx += dx2;
                localMxdy += dy2;
                ++pixelIndex;
            }
            cluster.sx = (cluster.x - cx) * invSqrtN;
            cluster.sy = (cluster.y - cy) * invSqrtN;
            cluster.sr = cluster.r1 / cluster.clpix.Count;
            cluster.sg = cluster.g1 / cluster.clpix.Count;
            cluster.sb = cluster.b1 / cluster.clpix.Count;
            // sn is the cluster's share of all listed pixels; 300 of 1200 gives 0.25.
            cluster.sn = cluster.clpix.Count / (double)totalPixels;
            cluster.rad = localDr / cluster.clpix.Count;
            cluster.srad = cluster.rad * invSqrtN;
            // These casts truncate rather than round, unlike the rounding used for Hue in
            // ExtractClusters.
            byte r2 = (byte)cluster.sr;
            byte g2 = (byte)cluster.sg;
            byte b2 = (byte)cluster.sb;
            ColorConverter.RgbToHsv(r2, g2, b2, out cluster.sh, out cluster.ss, out cluster.sv);
            cluster.isgrey = ColorConverter.IsAchromatic(r2, g2, b2);

            // The six spot centres are transformed in place, so running this method twice on the
            // same clusters shifts and scales them again.
            for (int j = 0; j < 6; j++)
            {
                cluster.ColorSpotCenters[j].X = (cluster.ColorSpotCenters[j].X - cx) * invSqrtN;
                cluster.ColorSpotCenters[j].Y = (cluster.ColorSpotCenters[j].Y - cy) * invSqrtN;
            }

            // The object-wide ranges from the first pass are copied into every cluster of the
            // object, so these values are the same for all of them.
            cluster.ymin = minYBPerCluster;
            cluster.ymax = maxYBPerCluster;
            cluster.rMin = minBPerCluster;
            cluster.gMin = minGPerCluster;
            cluster.bMin = minRPerCluster;
            cluster.rMax = maxBPerCluster;
            cluster.gMax = maxGPerCluster;
            cluster.bMax = maxRPerCluster;
            // The ratio of summed vertical to horizontal offsets becomes double.MaxValue when
            // there is no horizontal spread, for example when every visited pixel lies in one
            // column.
            if (Math.Abs(localMxdx) > 1E-08)
            {
                cluster.dy_del_dx = localMxdy / localMxdx;
            }
            else cluster.dy_del_dx = double.MaxValue;
        }
    }

    /// <summary>
    /// Вычисляет геометрические габариты бинарной маски: ширину и высоту обрамляющего прямоугольника.
    /// </summary>
    /// <param name="mask">Бинарная маска (больше 0 — область объекта, 0 — фон).</param>
    /// <param name="width">Ширина маски в пикселях.</param>
    /// <param name="height">Высота маски в пикселях.</param>
    /// <param name="extentX">Выходной параметр: ширина объекта.</param>
    /// <param name="extentY">Выходной параметр: высота объекта.</param>
    private static void GetMaskExtent(byte[,] mask, int width, int height, out int extentX, out int extentY)
    {
        // Defaults of 0 make an empty mask report an extent of 1 by 1.
        int minX = 0;
        int maxX = 0;
        int minY = 0;
        int maxY = 0;
        // This scans column by column for the first nonzero byte; setting j to width before the
        // break also ends the outer loop.
        for (int j = 0; j < width; j++)
        {
            for (int k = 0; k < height; k++)
            {
                if (mask[j, k] <= 0)
                    continue;
                minX = j;
                j = width;
                break;
            }
        }
        // The same scan runs from the right edge; l = -1 ends the outer loop.
        for (int l = width - 1; l >= 0; l--)
        {
            for (int m = 0; m < height; m++)
            {
                if (mask[l, m] <= 0)
                    continue;
                maxX = l;
                l = -1;
                break;
            }
        }
        // Rows are scanned top-down for the first row containing a nonzero byte.
        for (int n = 0; n < height; n++)
        {
            for (int column = 0; column < width; column++)
            {
                if (mask[column, n] <= 0)
                    continue;
                minY = n;
                n = height;
                break;
            }
        }
        for (int n = height - 1; n >= 0; n--)
        {
            for (int column = 0; column < width; column++)
            {
                if (mask[column, n] <= 0)
                    continue;
                maxY = n;
                n = -1;
                break;
            }
        }
        // The bounds are inclusive: minX = 10 and maxX = 19 give an extent of 10.
        extentX = maxX - minX + 1;
        extentY = maxY - minY + 1;
    }

    /// <summary>
    /// Определяет, занимает ли цветовой кластер большую часть объекта по площади, ширине и высоте.
    /// </summary>
    /// <param name="cluster">Цветовой кластер для проверки.</param>
    /// <param name="width">Ширина объекта в пикселях.</param>
    /// <param name="height">Высота объекта в пикселях.</param>
    /// <param name="totalPixels">Общее количество пикселей, с которыми сравнивается кластер.</param>
    /// <returns>true, если кластер удовлетворяет порогам заполнения, ширины и высоты; иначе false.</returns>
    private static bool IsDominantCluster(ColorCluster cluster, int width, int height, int totalPixels)
    {
        // Spans come from the clpix bound fields stored on the cluster, not from its pixel list.
        double clusterHeight = cluster.clpixYMax - cluster.clpixYMin;
        double clusterWidth = cluster.clpixXMax - cluster.clpixXMin;
        // All three tests are strict: with 1000 total pixels the cluster needs more than 650
        // pixels, plus more than half the mask width and 80% of its height.
        return cluster.clpix.Count / (double)totalPixels > 0.65 && clusterWidth / width > 0.5 && clusterHeight / height > 0.8;
    }
}
