/*
 * Splits the pixels of one motion object into colour clusters. BuildHistogram counts the object's
 * pixels in a three-dimensional red, green and blue histogram and records each pixel's cell in
 * binIndex. GrowClusterSeeds labels local maxima of that histogram as seeds and can spread each
 * label over nearby cells. ExtractClusters turns the labels into ColorCluster objects, grows them
 * across similar neighbouring pixels while counting contacts between clusters, then repeatedly
 * merges touching clusters with close mean colours and deactivates small ones. The steps share the
 * histogram, label table, binIndex, _binWidth and _clusterCount, so they must run in that order.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Gardalor.Analysis;

// Image bytes: 0 -> B, 1 -> G, 2 -> R
public class ColorClusterExtractor
{
    private const int ColorLevels = 256;
    /// <summary>
    /// Width of one histogram bin in channel units, 256 / ValueBins, set by BuildHistogram and
    /// ExtractClusters and read by IsLabelAt. With ValueBins 8 it is 32, so channel value 100 falls
    /// in bin 3 before the shift by one.
    /// </summary>
    private double _binWidth;
    /// <summary>
    /// Managed histogram and label tables of ExtendedValueBins cubed cells, indexed (red * bins +
    /// green) * bins + blue. BuildHistogram clears these arrays, while counting and labelling go
    /// through the pointer arguments.
    /// </summary>
    private double[] _histogram;
    private byte[] _labels;
    /// <summary>
    /// Number of seeds found by the last GrowClusterSeeds call. As a byte it stops at 255, which
    /// the seed test enforces, and labels 1 to _clusterCount map to cluster list indices 0 to
    /// _clusterCount − 1.
    /// </summary>
    private byte _clusterCount;
    private const int ModeAllObjects = 0;
    private const int ModeSingleObject = 1;
    private ColorClusterSettings _settings;
    /// <summary>
    /// Half-width of the cube searched around a histogram cell. GrowClusterSeeds sets it to 1
    /// before use, giving a 3 × 3 × 3 neighbourhood that keeps every lookup inside the table for
    /// cells 1 to ExtendedValueBins − 2.
    /// </summary>
    private int _searchRadius = 2;

    public ColorClusterExtractor()
    {
        // Both tables are sized once here from ExtendedValueBins, and every later index
        // computation assumes that same size.
        _settings = new ColorClusterSettings();
        _histogram = new double[_settings.ExtendedValueBins * _settings.ExtendedValueBins * _settings.ExtendedValueBins];
        _labels = new byte[_settings.ExtendedValueBins * _settings.ExtendedValueBins * _settings.ExtendedValueBins];
    }

    /// <summary>
    /// Adds one count per pixel of the object numbered objectIndex (1-based into map.motionObjects)
    /// to the histogram, taking coordinates from xs and ys, and stores each pixel's cell index in
    /// binIndex at its linear image position. Each channel value is divided by _binWidth and
    /// shifted up by one, so index 0 on any axis stays empty. In single-object mode an index beyond
    /// MotionObjectsCount returns before anything is touched.
    /// </summary>
    private unsafe void BuildHistogram(double* histogram, byte* labels, byte* image, int* binIndex, short* xs, short* ys, int objectIndex, MotionMap map, int mode, ref double maxValue)
    {
        if (mode == 1 && objectIndex > map.MotionObjectsCount)
        {
            return;
        }
        _binWidth = 256d / _settings.ValueBins;
        Array.Clear(_histogram, 0, _histogram.Length);
        Array.Clear(_labels, 0, _labels.Length);
        Rect rect;
        int offset;
        int px;
        int n;
        int greenBin;
        int blueBin;
        int bin = 0;
        int bins = _settings.ExtendedValueBins;
        rect = map.motionObjects[objectIndex - 1].GetRect();
        int pixel = 0;
        int count = map.motionObjects[objectIndex - 1].ObjectPixelsCount;
        for (n = 0; n < count; n++)
        {
            px = xs[n];
            // The linear index is y * Width + x and the byte offset is three times that, so image
            // rows are taken to have no padding.
            pixel = ys[n] * map.Width + px;
            offset = (pixel) * 3;
            blueBin = (int)(image[offset] / _binWidth) + 1;
            greenBin = (int)(((image + offset))[1] / _binWidth) + 1;
            // With ValueBins 8 and ExtendedValueBins 10, a pixel with red 200, green 100 and blue
            // 10 gives bins 7, 4 and 1, so its cell is (7 * 10 + 4) * 10 + 1 = 741.
            bin = ((((int)(((image + offset))[2] / _binWidth) + 1) * bins + greenBin) * bins + blueBin);
            histogram[bin] = histogram[bin] + 1;
            binIndex[pixel] = bin;
        }
        // maxValue comes back as 0, so the seed threshold in GrowClusterSeeds, a tenth of it, is 0
        // and every positive local maximum qualifies.
        maxValue = 0;
    }

    /// <summary>
    /// Scans every interior histogram cell and marks as a seed each cell with a positive count that
    /// no cell of its 3 × 3 × 3 neighbourhood exceeds. Seeds get labels 1, 2, 3 and so on in scan
    /// order, red outermost. Equal neighbours do not disqualify a cell, so a flat top of several
    /// equal cells gives several seeds. Each seed can then be widened by FillRegion and, with
    /// IncludeGrayscale, by copying its label onto its six face neighbours.
    /// </summary>
    protected unsafe void GrowClusterSeeds(double* histogram, byte* labels, double maxValue)
    {
        int bins = _settings.ExtendedValueBins;
        int redBin;
        int greenBin;
        int blueBin;
        int planeOffset;
        int rowOffset;
        int neighbor;
        int dr;
        int dg;
        int db;
        int planeBase;
        int rowBase;
        int cell;
        double value;
        bool isPeak;
        List<int> peakRed = new List<int>(8);
        List<int> peakGreen = new List<int>(8);
        List<int> peakBlue = new List<int>(8);
        _searchRadius = 1;
        // A seed needs at least a tenth of maxValue. For example, with maxValue 200 a peak of 19
        // is dropped and a peak of 20 is kept.
        double threshold = maxValue * 0.1;
        _clusterCount = 0;
        int planeSize = bins * bins;
        redBin = 1;
        planeBase = redBin * planeSize;
        // Each axis runs from 1 to ExtendedValueBins − 2, so the ±1 neighbour reads never leave
        // the table.
        while (redBin < _settings.ExtendedValueBins - 1)
        {
            greenBin = 1;
            rowBase = greenBin * bins + planeBase;
            while (greenBin < _settings.ExtendedValueBins - 1)
            {
                blueBin = 1;
                cell = blueBin + rowBase;
                while (blueBin < _settings.ExtendedValueBins - 1)
                {
                    value = histogram[cell];
                    if (value > 0)
                    {
                        isPeak = true;
                        dr = -_searchRadius;
                        planeOffset = (redBin + dr) * planeSize;
                        // The break leaves only the blue loop, and the isPeak tests on the green
                        // and red loops end the rest of the search.
                        while (dr <= _searchRadius && isPeak)
                        {
                            dg = -_searchRadius;
                            rowOffset = planeOffset + (greenBin + dg) * bins;
                            while (dg <= _searchRadius && isPeak)
                            {
                                db = -_searchRadius;
                                neighbor = rowOffset + blueBin + db;
                                while (db <= _searchRadius)
                                {
                                    // The cell itself lies in the cube but never counts against
                                    // itself, because the test is strictly greater.
                                    if (histogram[neighbor] > value)
                                    {
                                        isPeak = false;
                                        break;
                                    }
                                    db++;
                                    neighbor++;
                                }
                                dg++;
                                rowOffset += bins;
                            }
                            dr++;
                            planeOffset += planeSize;
                        }
                        // Past 255 seeds, further peaks are ignored, because labels are bytes and
                        // 0 means unlabelled.
                        if (isPeak && value >= threshold && _clusterCount < byte.MaxValue)
                        {
                            _clusterCount++;
                            labels[cell] = _clusterCount;
                            peakRed.Add(redBin);
                            peakGreen.Add(greenBin);
                            peakBlue.Add(blueBin);
                        }
                    }
                    blueBin++;
                    cell++;
                }
                greenBin++;
                rowBase += bins;
            }
            redBin++;
            planeBase += planeSize;
        }
        {
            byte label;
            // Seeds are processed in label order, so an earlier seed's fill claims shared cells
            // first. FillRegion only takes cells still labelled 0, so it never overwrites another
            // seed's cell.
            for (int n = 0; n < peakRed.Count; n++)
            {
                if (_settings.EnableMerging)
                {
                    FillRegion(histogram, labels, peakRed[n], peakGreen[n], peakBlue[n]);
                }
                if (_settings.IncludeGrayscale)
                {
                    redBin = peakRed[n];
                    greenBin = peakGreen[n];
                    blueBin = peakBlue[n];
                    // This is the seed's own label, which FillRegion leaves unchanged.
                    label = labels[(peakRed[n] * _settings.ExtendedValueBins + peakGreen[n]) * _settings.ExtendedValueBins + peakBlue[n]];
                    dr = -_searchRadius;
                    planeOffset = (redBin + dr) * bins * bins;
                    while (dr <= _searchRadius)
                    {
                        dg = -_searchRadius;
                        rowOffset = planeOffset + (greenBin + dg) * bins;
                        while (dg <= _searchRadius)
                        {
                            db = -_searchRadius;
                            neighbor = rowOffset + blueBin + db;
                            while (db <= _searchRadius)
                            {
                                // Only the six face neighbours, one step along a single axis, get
                                // the label. These writes replace whatever label was there, so
                                // where regions meet, the later seed wins.
                                if (dr * dr + dg * dg + db * db == 1)
                                {
                                    labels[neighbor] = label;
                                }
                                db++;
                                neighbor++;
                            }
                            dg++;
                            rowOffset += bins;
                        }
                        dr++;
                        planeOffset += bins * bins;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Breadth-first fill through the histogram from a seed cell, stepping along one axis at a
    /// time. Each unlabelled cell whose count is at least MergeRatio times the seed's count gets
    /// the seed's label. The queue keeps coordinates in three parallel arrays of 1000 entries, so a
    /// region stops once 1000 cells, seed included, have been queued; cells queued but not yet
    /// expanded keep their label. Example: a seed count of 40 with MergeRatio 0.5 admits neighbours
    /// holding 20 or more.
    /// </summary>
    protected unsafe void FillRegion(double* histogram, byte* labels, int startRed, int startGreen, int startBlue)
    {
        int index = 0;
        int head;
        int tail;
        int[] queueRed = new int[1000];
        int[] queueBlue = new int[1000];
        int[] queueGreen = new int[1000];
        head = 0;
        tail = 0;
        queueRed[tail] = startRed;
        queueGreen[tail] = startGreen;
        queueBlue[tail] = startBlue;
        index = (queueRed[tail] * _settings.ExtendedValueBins + queueGreen[tail]) * _settings.ExtendedValueBins + queueBlue[tail];
        tail++;
        double seedValue = histogram[index];
        int label = labels[index];
        // If MergeRatio is 0 or less, empty cells also pass. The fill is then bounded only by
        // other labels, the table edges and the queue size.
        double minValue = seedValue * _settings.MergeRatio;
        do
        {
            // Each neighbour's index is computed before its bounds test, but that test comes first
            // in the condition, so the out-of-range entry is never read.
            index = (queueRed[head] * _settings.ExtendedValueBins + queueGreen[head]) * _settings.ExtendedValueBins + queueBlue[head] - 1;
            if (queueBlue[head] - 1 >= 0 && labels[index] == 0 && histogram[index] >= minValue && tail < 1000)
            {
                labels[index] = (byte)label;
                queueRed[tail] = queueRed[head];
                queueGreen[tail] = queueGreen[head];
                queueBlue[tail] = queueBlue[head] - 1;
                tail++;
            }
            index = (queueRed[head] * _settings.ExtendedValueBins + queueGreen[head]) * _settings.ExtendedValueBins + queueBlue[head] + 1;
            if (queueBlue[head] + 1 < _settings.ExtendedValueBins && labels[index] == 0 && histogram[index] >= minValue && tail < 1000)
            {
                labels[index] = (byte)label;
                queueRed[tail] = queueRed[head];
                queueGreen[tail] = queueGreen[head];
                queueBlue[tail] = queueBlue[head] + 1;
                tail++;
            }
            index = (queueRed[head] * _settings.ExtendedValueBins + queueGreen[head] - 1) * _settings.ExtendedValueBins + queueBlue[head];
            if (queueGreen[head] - 1 >= 0 && labels[index] == 0 && histogram[index] >= minValue && tail < 1000)
            {
                labels[index] = (byte)label;
                queueRed[tail] = queueRed[head];
                queueGreen[tail] = queueGreen[head] - 1;
                queueBlue[tail] = queueBlue[head];
                tail++;
            }
            index = (queueRed[head] * _settings.ExtendedValueBins + queueGreen[head] + 1) * _settings.ExtendedValueBins + queueBlue[head];
            if (queueGreen[head] + 1 < _settings.ExtendedValueBins && labels[index] == 0 && histogram[index] >= minValue && tail < 1000)
            {
                labels[index] = (byte)label;
                queueRed[tail] = queueRed[head];
                queueGreen[tail] = queueGreen[head] + 1;
                queueBlue[tail] = queueBlue[head];
                tail++;
            }
            index = ((queueRed[head] - 1) * _settings.ExtendedValueBins + queueGreen[head]) * _settings.ExtendedValueBins + queueBlue[head];
            if (queueRed[head] - 1 >= 0 && labels[index] == 0 && histogram[index] >= minValue && tail < 1000)
            {
                labels[index] = (byte)label;
                queueRed[tail] = queueRed[head] - 1;
                queueGreen[tail] = queueGreen[head];
                queueBlue[tail] = queueBlue[head];
                tail++;
            }
            index = ((queueRed[head] + 1) * _settings.ExtendedValueBins + queueGreen[head]) * _settings.ExtendedValueBins + queueBlue[head];
            if (queueRed[head] + 1 < _settings.ExtendedValueBins && labels[index] == 0 && histogram[index] >= minValue && tail < 1000)
            {
                labels[index] = (byte)label;
                queueRed[tail] = queueRed[head] + 1;
                queueGreen[tail] = queueGreen[head];
                queueBlue[tail] = queueBlue[head];
                tail++;
            }
            // head advances one entry per pass. The loop ends when the queue is empty or either
            // cursor reaches the 1000-entry limit.
            head++;
        } while (tail - head != 0 && tail < 1000 && head < 1000);
    }

    /// <summary>
    /// Across the whole table, sets the count of every cell labelled 2 to 0 and relabels that cell
    /// 3.
    /// </summary>
    protected unsafe void ResetUnlabeled(double* histogram, byte* labels)
    {
        int n = 0;
        int total = _settings.ExtendedValueBins * _settings.ExtendedValueBins * _settings.ExtendedValueBins;
        for (n = 0; n < total; n++)
        {
            if (labels[n] == 2)
            {
                histogram[n] = 0;
                labels[n] = 3;
            }
        }
    }

    // Postprocessing = splitting of clusters and post splitting of clusters
    public unsafe void ExtractClusters(int objectIndex, MotionMap map, ref List<ColorCluster> clusters, ref List<ColorCluster> extraClusters, int* clusterMap, int* binIndex, double* histogram, byte* labels, byte* image, short* objectMap, int mode)
    {
        // Builds the colour clusters of object objectIndex: it fills the histogram, finds seeds,
        // creates one ColorCluster per label and assigns each object pixel to the cluster of its
        // cell. It then grows clusters spatially, merges similar touching ones and marks small
        // ones inactive. clusterMap receives each pixel's cluster list index.
        int k;
        int j;
        int px;
        int py;
        int pixelNo;
        ColorCluster cluster;
        Rect rect;
        byte red;
        byte green;
        byte blue;
        byte meanR;
        byte meanG;
        byte meanB;
        int largest;
        int secondLargest;
        double maxValue = 0;
        // Largest weighted colour distance from a cluster's starting mean that a grown pixel may
        // have. The step-to-step limit in the growth loop is 18.
        double maxMeanDistance = 38;
        if (mode == 1 && objectIndex > map.MotionObjectsCount)
        {
            return;
        }
        _binWidth = 256d / _settings.ValueBins;
        int pos, end;
        // Object numbers are 1-based, so object n sits at index n − 1.
        MotionObject motionObject = map.motionObjects[objectIndex - 1];
        int pixelCount = motionObject.ObjectPixelsCount;
        rect = map.motionObjects[objectIndex - 1].GetRect();
        unsafe
        {
            // Pinning keeps the coordinate arrays in place while the helpers read them through
            // pointers. Taking the address of element 0 throws if an array is empty.
            fixed (short* unsafeFx = &motionObject.motionX[0])
            {
                fixed (short* unsafeFy = &motionObject.motionY[0])
                {
                    // The order matters: the histogram and binIndex must be filled before seeds
                    // are found, and _clusterCount is known only after GrowClusterSeeds.
                    BuildHistogram(histogram, labels, image, binIndex, unsafeFx, unsafeFy, objectIndex, map, mode, ref maxValue);
                    GrowClusterSeeds(histogram, labels, maxValue);
                    int pixel = 0;
                    // One cluster is created per label. The lookup clusters[label − 1] below lands
                    // on the right entry only if clusters was empty on entry.
                    for (j = 1; j <= _clusterCount; j++)
                    {
                        cluster = new ColorCluster();
                        cluster.objix = objectIndex;
                        cluster.x = 0;
                        cluster.y = 0;
                        cluster.r = 0;
                        cluster.g = 0;
                        cluster.b = 0;
                        cluster.mrg = -1;
                        cluster.active = true;
                        cluster.rad1 = 0;
                        cluster.x1 = 0;
                        cluster.y1 = 0;
                        cluster.r1 = 0;
                        cluster.g1 = 0;
                        cluster.b1 = 0;
                        cluster.clpixPos0 = 0;
                        clusters.Add(cluster);
                    }
                    // Each pixel joins the cluster of its histogram cell's label. Pixels whose
                    // cell has label 0 leave clusterMap unchanged, and the growth step treats -1
                    // there as free, so clusterMap must already hold -1 for such pixels.
                    for (pixelNo = 0; pixelNo < pixelCount; pixelNo++)
                    {
                        px = unsafeFx[pixelNo];
                        py = unsafeFy[pixelNo];
                        pixel = py * map.Width + px;
                        k = (pixel) * 3;
                        blue = (image + k)[0];
                        green = (image + k)[1];
                        red = (image + k)[2];
                        j = labels[binIndex[pixel]];
                        k = j - 1;
                        if (j + 0 > 0)
                        {
                            // clusterMap is set even when the cluster already has 50000 pixels,
                            // although that pixel then goes into neither clpix nor the sums.
                            clusterMap[pixel] = k;
                            cluster = clusters[k];
                            if (cluster.clpix.Count < 50000)
                            {
                                cluster.x1 = cluster.x1 + px;
                                cluster.y1 = cluster.y1 + py;
                                cluster.r1 = cluster.r1 + red;
                                cluster.g1 = cluster.g1 + green;
                                cluster.b1 = cluster.b1 + blue;
                                cluster.clpix.Add(new PixelPoint(px, py));
                            }
                        }
                    }

                    // Для каждого кластера присваиваем среденее значение
                    for (k = 0; k < clusters.Count; k++)
                    {
                        cluster = clusters[k];
                        // rc, gc and bc hold the mean of the initial pixels only. The growth loop
                        // adds to the sums but never recomputes these, so it always compares
                        // against this first mean.
                        cluster.rc = cluster.r1 / cluster.clpix.Count;
                        cluster.gc = cluster.g1 / cluster.clpix.Count;
                        cluster.bc = cluster.b1 / cluster.clpix.Count;
                    }

                    // Матрица связанности классов
                    int[,] adjacency = new int[clusters.Count, clusters.Count];
                    for (int row = 0; row < clusters.Count; row++)
                    {
                        for (int col = 0; col < clusters.Count; col++)
                        {
                            adjacency[row, col] = 0;
                        }
                    }

                    // Для каждого кластера размечаем только соседние пиксели
                    largest = 0;
                    secondLargest = 0;
                    // Round-robin region growing: each pass expands one pending pixel, at
                    // clpixPos0, of every active cluster, so clusters advance at the same pace and
                    // compete evenly for free pixels. A free neighbour is appended, and one owned
                    // by another cluster adds a contact both ways. The loop ends when a pass finds
                    // no pending pixel. With EnableHueSplit off it ends after one pass with all
                    // contacts zero, so no merge happens later.
                    bool done = false;
                    while (done == false)
                    {
                        done = true;
                        for (k = 0; k < clusters.Count; k++)
                        {
                            cluster = clusters[k];
                            pos = cluster.clpixPos0;
                            end = cluster.clpix.Count;
                            // end < 50000 and pos < 50000 bound the pixel list and so guarantee
                            // the loop ends.
                            if (_settings.EnableHueSplit && cluster.clpix.Count > 0 && cluster.active && end - pos != 0 && end < 50000 && pos < 50000)
                            {
                                done = false;
                                meanR = (byte)cluster.rc;
                                meanG = (byte)cluster.gc;
                                meanB = (byte)cluster.bc;
                                // This is the colour of the pixel being expanded. The limit of 18
                                // is measured from it, so a cluster can follow a gradient step by
                                // step while the mean test caps the total drift at
                                // maxMeanDistance.
                                pixel = cluster.clpix[pos].Y * map.Width + cluster.clpix[pos].X;
                                j = (pixel) * 3;
                                byte seedB = (image + j)[0];
                                byte seedG = (image + j)[1];
                                byte seedR = (image + j)[2];

                                //Дальше

                                pixel = cluster.clpix[pos].Y * map.Width + cluster.clpix[pos].X + 1;
                                if (cluster.clpix[pos].X + 1 < map.Width)
                                {
                                    j = (pixel) * 3;
                                    blue = (image + j)[0];
                                    green = (image + j)[1];
                                    red = (image + j)[2];
                                    if (objectMap[pixel] == objectIndex && ClusterMath.WeightedColorDistance(seedR, seedG, seedB, red, green, blue) < 18 && ClusterMath.WeightedColorDistance(meanR, meanG, meanB, red, green, blue) < maxMeanDistance)
                                    {
                                        if (clusterMap[pixel] == -1)
                                        {
                                            if (end < 50000)
                                            {
                                                cluster.clpix.Add(new PixelPoint(cluster.clpix[pos].X + 1, cluster.clpix[pos].Y));
                                                clusterMap[pixel] = k;
                                                // clpix[end] is the pixel just added, because end
                                                // still equals the count before the Add.
                                                cluster.x1 = cluster.x1 + cluster.clpix[end].X;
                                                cluster.y1 = cluster.y1 + cluster.clpix[end].Y;
                                                cluster.r1 = cluster.r1 + red;
                                                cluster.g1 = cluster.g1 + green;
                                                cluster.b1 = cluster.b1 + blue;
                                                end++;
                                            }
                                        }
                                        else if (k != clusterMap[pixel])
                                        {
                                            // Each contact is counted from both sides, keeping the
                                            // matrix symmetric. The same border is counted again
                                            // when the other cluster expands its own pixel there.
                                            adjacency[k, clusterMap[pixel]] = adjacency[k, clusterMap[pixel]] + 1;
                                            adjacency[clusterMap[pixel], k] = adjacency[clusterMap[pixel], k] + 1;
                                        }
                                    }
                                }

                                // Сліва
                                pixel = cluster.clpix[pos].Y * map.Width + cluster.clpix[pos].X - 1;
                                if (cluster.clpix[pos].X - 1 >= 0)
                                {
                                    j = (pixel) * 3;
                                    blue = (image + j)[0];
                                    green = (image + j)[1];
                                    red = (image + j)[2];
                                    if (objectMap[pixel] == objectIndex && ClusterMath.WeightedColorDistance(seedR, seedG, seedB, red, green, blue) < 18 && ClusterMath.WeightedColorDistance(meanR, meanG, meanB, red, green, blue) < maxMeanDistance)
                                    {
                                        if (clusterMap[pixel] == -1)
                                        {
                                            if (end < 50000)
                                            {
                                                cluster.clpix.Add(new PixelPoint(cluster.clpix[pos].X - 1, cluster.clpix[pos].Y));
                                                clusterMap[pixel] = k;
                                                cluster.x1 = cluster.x1 + cluster.clpix[end].X;
                                                cluster.y1 = cluster.y1 + cluster.clpix[end].Y;
                                                cluster.r1 = cluster.r1 + red;
                                                cluster.g1 = cluster.g1 + green;
                                                cluster.b1 = cluster.b1 + blue;
                                                end++;
                                            }
                                        }
                                        else if (k != clusterMap[pixel])
                                        {
                                            adjacency[k, clusterMap[pixel]] = adjacency[k, clusterMap[pixel]] + 1;
                                            adjacency[clusterMap[pixel], k] = adjacency[clusterMap[pixel], k] + 1;
                                        }
                                    }
                                }

                                // Снизу
                                pixel = (cluster.clpix[pos].Y + 1) * map.Width + cluster.clpix[pos].X;
                                if (cluster.clpix[pos].Y + 1 < map.Height)
                                {
                                    j = (pixel) * 3;
                                    blue = (image + j)[0];
                                    green = (image + j)[1];
                                    red = (image + j)[2];
                                    if (objectMap[pixel] == objectIndex && ClusterMath.WeightedColorDistance(seedR, seedG, seedB, red, green, blue) < 18 && ClusterMath.WeightedColorDistance(meanR, meanG, meanB, red, green, blue) < maxMeanDistance)
                                    {
                                        if (clusterMap[pixel] == -1)
                                        {
                                            if (end < 50000)
                                            {
                                                cluster.clpix.Add(new PixelPoint(cluster.clpix[pos].X, cluster.clpix[pos].Y + 1));
                                                clusterMap[pixel] = k;
                                                cluster.x1 = cluster.x1 + cluster.clpix[end].X;
                                                cluster.y1 = cluster.y1 + cluster.clpix[end].Y;
                                                cluster.r1 = cluster.r1 + red;
                                                cluster.g1 = cluster.g1 + green;
                                                cluster.b1 = cluster.b1 + blue;
                                                end++;
                                            }
                                        }
                                        else if (k != clusterMap[pixel])
                                        {
                                            adjacency[k, clusterMap[pixel]] = adjacency[k, clusterMap[pixel]] + 1;
                                            adjacency[clusterMap[pixel], k] = adjacency[clusterMap[pixel], k] + 1;
                                        }
                                    }
                                }

                                // Зверху
                                pixel = (cluster.clpix[pos].Y - 1) * map.Width + cluster.clpix[pos].X;
                                if (cluster.clpix[pos].Y - 1 >= 0)
                                {
                                    j = (pixel) * 3;
                                    blue = (image + j)[0];
                                    green = (image + j)[1];
                                    red = (image + j)[2];
                                    if (objectMap[pixel] == objectIndex && ClusterMath.WeightedColorDistance(seedR, seedG, seedB, red, green, blue) < 18 && ClusterMath.WeightedColorDistance(meanR, meanG, meanB, red, green, blue) < maxMeanDistance)
                                    {
                                        if (clusterMap[pixel] == -1)
                                        {
                                            if (end < 50000)
                                            {
                                                cluster.clpix.Add(new PixelPoint(cluster.clpix[pos].X, cluster.clpix[pos].Y - 1));
                                                clusterMap[pixel] = k;
                                                cluster.x1 = cluster.x1 + cluster.clpix[end].X;
                                                cluster.y1 = cluster.y1 + cluster.clpix[end].Y;
                                                cluster.r1 = cluster.r1 + red;
                                                cluster.g1 = cluster.g1 + green;
                                                cluster.b1 = cluster.b1 + blue;
                                                end++;
                                            }
                                        }
                                        else if (k != clusterMap[pixel])
                                        {
                                            adjacency[k, clusterMap[pixel]] = adjacency[k, clusterMap[pixel]] + 1;
                                            adjacency[clusterMap[pixel], k] = adjacency[clusterMap[pixel], k] + 1;
                                        }
                                    }
                                }

                                // pos and clpixPos0 move together, and the next pass resumes from
                                // clpixPos0.
                                pos++;
                                cluster.clpixPos0 = cluster.clpixPos0 + 1;
                            }
                        }
                    }

                    // Перекрашуємо пікселі сусідних кластерів з схожим кольором

                    int activeCount = 100;
                    ColorCluster clusterA;
                    ColorCluster clusterB;
                    double threshold;
                    // The merge threshold rises by one from 28 to 53, at most 26 rounds. The loop
                    // stops early once two or fewer clusters were active at the last count. Each
                    // round merges every touching pair of active clusters whose mean colours are
                    // closer than the threshold.
                    for (double delta = 28; activeCount > 2 && delta <= 53; delta++)
                    {
                        for (int first = 0; first < clusters.Count; first++)
                        {
                            for (int second = first + 1; second < clusters.Count; second++)
                            {
                                if (adjacency[first, second] >= 1)
                                {
                                    clusterA = clusters[first];
                                    clusterB = clusters[second];
                                    // x1 and y1 are coordinate sums, not means. When the sums
                                    // differ no more in x than in y, the limit is raised by a
                                    // fifth, so delta 28 becomes 33.6.
                                    if (Math.Abs(clusterA.x1 - clusterB.x1) <= Math.Abs(clusterA.y1 - clusterB.y1))
                                    {
                                        threshold = delta * 1.2;
                                    }
                                    else
                                    {
                                        threshold = delta;
                                    }
                                    // The means are recomputed from the current sums and counts,
                                    // so they include grown pixels. Each mean lies in 0 to 255 and
                                    // fits the byte cast.
                                    if (clusterA.active && clusterB.active && ClusterMath.WeightedColorDistance((byte)(clusterA.r1 / clusterA.clpix.Count), (byte)(clusterA.g1 / clusterA.clpix.Count), (byte)(clusterA.b1 / clusterA.clpix.Count),
                                            (byte)(clusterB.r1 / clusterB.clpix.Count), (byte)(clusterB.g1 / clusterB.clpix.Count), (byte)(clusterB.b1 / clusterB.clpix.Count)) < threshold)
                                    {
                                        // Нам хватает слипания кластеров по цветовому расстоянию, если нужно слипание кластеров по общей границе, это уже другая тема для разговора
                                        ClusterMath.MergeCluster(motionObject, clusterA, clusterB, first, second, clusterMap, rect, map.Width);
                                        // After a merge, the second cluster's contacts are added
                                        // into the first's row and column and then cleared. The
                                        // first cluster thus carries both borders into later
                                        // tests, while the second's row and column stay zero.
                                        adjacency[first, second] = 0;
                                        adjacency[second, first] = 0;
                                        for (int other = 0; other < clusters.Count; other++)
                                        {
                                            if (other != first && other != second)
                                            {
                                                adjacency[first, other] = adjacency[first, other] + adjacency[second, other];
                                                adjacency[other, first] = adjacency[other, first] + adjacency[other, second];
                                                adjacency[second, other] = 0;
                                                adjacency[other, second] = 0;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // Определяем максимальный размер кластера - нужно для обработки оставшихся не Acitve кластеров
                        activeCount = 0;
                        largest = 0;
                        secondLargest = 0;
                        for (int n = 0; n < clusters.Count; n++)
                        {
                            clusterA = clusters[n];
                            if (clusterA.active) activeCount++;
                            if (clusterA.clpix.Count > largest)
                            {
                                secondLargest = largest;
                                largest = clusterA.clpix.Count;
                            }
                            else
                            {
                                if ((clusterA.clpix.Count) > secondLargest) secondLargest = clusterA.clpix.Count;
                            }
                        }
                        for (int n = 0; n < clusters.Count; n++)
                        {
                            clusterA = clusters[n];
                            // A cluster is dropped when it has fewer than 3 pixels, under a tenth
                            // of the largest, or under a fifth of the second largest. With sizes
                            // 1000 and 400, a cluster of 90 goes (under 100) and one of 120 stays.
                            if (!clusterA.active || clusterA.clpix.Count < 3 || (clusterA.clpix.Count) < (0.1 * largest) || (clusterA.clpix.Count) < (0.2 * secondLargest))
                            {
                                clusterA.active = false;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reports whether the histogram cell holding this colour carries the given label. The cell
    /// index is computed from the three channel bins, each shifted up by one as in BuildHistogram.
    /// </summary>
    protected unsafe bool IsLabelAt(byte red, byte green, byte blue, byte* labels, byte label)
    {
        // Uses the _binWidth left by the last BuildHistogram or ExtractClusters call, and needs
        // labels laid out in ExtendedValueBins cubed cells with red as the outer index.
        int redBin = (int)(red / _binWidth) + 1;
        int greenBin = (int)(green / _binWidth) + 1;
        int blueBin = (int)(blue / _binWidth) + 1;
        int index = (redBin * _settings.ExtendedValueBins + greenBin) * _settings.ExtendedValueBins + blueBin;
        if (labels[index] == label)
        {
            return true;
        }
        return false;
    }
}
