/*
 * Splits one motion object's pixels into color clusters. The object's pixels are counted into a
 * three-dimensional color histogram, and local maxima of that histogram become numbered labels.
 * Each pixel whose bin carries a label seeds the matching cluster. Clusters then grow over
 * neighboring pixels of the same object whose color is close to both the seed pixel and the
 * cluster mean, recording which clusters touch. Touching clusters with similar mean colors are
 * merged under a tolerance that widens step by step, and small clusters are deactivated.
 * FindColorClusters runs BuildHistogram, FindPeaks, growing and merging in that order, and the
 * fields carry the bin width, peak count and settings between those calls.
 */
using Gardalor.Analysis;
using System;
using System.Collections.Generic;
using System.Windows;

/// <summary>
/// Pixel colors are read as three bytes at offset (y * Width + x) * 3. The sums put byte 2 into r1
/// and byte 0 into b1, and ColorDistance always receives byte 2 first.
/// </summary>
public class ColorClusterSegmenter
{
    private const int ColorLevels = 256;

    /// <summary>
    /// Channel-value width of one histogram bin, 256 / ValueWindowSize; a window size of 16 gives
    /// 16, so values 0..15 share one bin. It is set by BuildHistogram and FindColorClusters and
    /// read by IsBinLabel.
    /// </summary>
    private double _binWidth;

    /// <summary>
    /// Flat histogram of HistogramSize cubed entries, indexed (bin2 * size + bin1) * size + bin0;
    /// BuildHistogram clears it.
    /// </summary>
    private double[] _histogram;

    /// <summary>
    /// Per-bin labels parallel to _histogram: 0 means unlabeled and 1.._peakCount name peaks;
    /// cleared together with _histogram.
    /// </summary>
    private byte[] _binLabels;

    /// <summary>
    /// Number of peaks found by the last FindPeaks call; as a byte it caps labels at 255 and keeps
    /// 0 free for unlabeled bins.
    /// </summary>
    private byte _peakCount;

    /// <summary>
    /// In mode 1 an objectIndex above MotionObjectsCount makes BuildHistogram and FindColorClusters
    /// return at once; mode 0 skips that check.
    /// </summary>
    private const int ModeAllObjects = 0;

    private const int ModeSingleObject = 1;

    private ClusterSettings _settings;

    /// <summary>
    /// Half-width of the cubic bin neighborhood in FindPeaks, which sets it to 1 before use to
    /// match its one-bin border on each axis.
    /// </summary>
    private int _neighborhoodRadius = 2;

    public ColorClusterSegmenter()
    {
        // Both buffers get HistogramSize cubed entries from a fresh ClusterSettings; a size of 18
        // gives 5832 bins each.
        _settings = new ClusterSettings();
        _histogram = new double[_settings.HistogramSize * _settings.HistogramSize * _settings.HistogramSize];
        _binLabels = new byte[_settings.HistogramSize * _settings.HistogramSize * _settings.HistogramSize];
    }

    /// <summary>
    /// Counts the object's pixels into the histogram and stores each pixel's bin index in pixelBins
    /// at that pixel's image position, where FindColorClusters later looks up its label. xs and ys
    /// give the object's pixel coordinates, and objectIndex is one-based.
    /// </summary>
    private unsafe void BuildHistogram(double* histogram, byte* labels, byte* image, int* pixelBins, short* xs, short* ys, int objectIndex, MotionMap map, int mode, ref double maxValue)
    {
        if (mode == 1 && objectIndex > map.MotionObjectsCount)
        {
            return;
        }
        // The +1 shift below keeps bin 0 empty. With bin width 16, channel values 0..255 land in
        // bins 1..16, so HistogramSize must exceed ValueWindowSize for the top bin to fit.
        _binWidth = 256.0 / (double)_settings.ValueWindowSize;
        // Only the instance arrays are cleared here, while counting writes through the histogram
        // pointer, so counts start from zero when that pointer refers to _histogram.
        System.Array.Clear(_histogram, 0, _histogram.Length);
        System.Array.Clear(_binLabels, 0, _binLabels.Length);
        int offset, px, n, bin1, bin0;
        int bin = 0;
        int size = _settings.HistogramSize;
        int pixel = 0;
        // objectIndex is one-based, so object 1 is motionObjects[0].
        int count = map.motionObjects[objectIndex - 1].ObjectPixelsCount;
        n = 0;
        while (n < count)
        {
            px = xs[n];
            pixel = ys[n] * map.Width + px;
            offset = pixel * 3;
            bin0 = (int)((double)(int)image[offset] / _binWidth) + 1;
            bin1 = (int)((double)(int)(image + offset)[1] / _binWidth) + 1;
            // With bin width 16 and size 18, bytes (200, 30, 100) give bin0 13, bin1 2 and bin2 7,
            // so the index is (7 * 18 + 2) * 18 + 13 = 2317.
            bin = (((int)((double)(int)(image + offset)[2] / _binWidth) + 1) * size + bin1) * size + bin0;
            double* cell = histogram + bin;
            *cell += 1.0;
            // pixelBins is indexed by image position rather than by the loop counter, so any
            // object pixel leads straight to its bin.
            pixelBins[pixel] = bin;
            n++;
        }
        // maxValue comes back as zero, so FindPeaks' tenth-of-maximum threshold is zero and any
        // nonzero local maximum qualifies.
        maxValue = 0.0;
    }

    /// <summary>
    /// Labels each interior bin that is a local maximum, then optionally spreads each peak's label
    /// outward. Labels are numbered 1, 2, ... in scan order, with bin2 slowest and bin0 fastest.
    /// Peak coordinates are kept so the second pass can revisit each peak.
    /// </summary>
    protected unsafe void FindPeaks(double* histogram, byte* labels, double maxValue)
    {
        int size = _settings.HistogramSize;
        int bz, by, bx, nz, ny, nIndex, dz, dy, dx, zOffset, yOffset, index;
        double value;
        bool isPeak;
        List<int> peakZ = new List<int>(8);
        List<int> peakY = new List<int>(8);
        List<int> peakX = new List<int>(8);
        _neighborhoodRadius = 1;
        // A peak must reach a tenth of maxValue; a maximum of 400 requires at least 40 counts.
        double threshold = maxValue * 0.1;
        _peakCount = 0;
        int plane = size * size;
        bz = 1;
        zOffset = bz * plane;
        // Scanning from 1 to size - 2 on each axis keeps every neighbor offset of -1..+1 inside
        // the buffer, so border bins are never peaks.
        while (bz < _settings.HistogramSize - 1)
        {
            by = 1;
            yOffset = by * size + zOffset;
            while (by < _settings.HistogramSize - 1)
            {
                bx = 1;
                index = bx + yOffset;
                while (bx < _settings.HistogramSize - 1)
                {
                    value = histogram[index];
                    // Empty bins are skipped, so every peak has at least one pixel counted into
                    // it.
                    if (value > 0.0)
                    {
                        // The bin stays a peak only if no bin in its 3x3x3 cube is strictly
                        // larger. Equal neighbors do not disqualify it, so a flat plateau of equal
                        // counts yields several adjacent peaks.
                        isPeak = true;
                        dz = -_neighborhoodRadius;
                        nz = (bz + dz) * plane;
                        while (isPeak && dz <= _neighborhoodRadius)
                        {
                            dy = -_neighborhoodRadius;
                            ny = nz + (by + dy) * size;
                            while (isPeak && dy <= _neighborhoodRadius)
                            {
                                dx = -_neighborhoodRadius;
                                nIndex = ny + bx + dx;
                                while (dx <= _neighborhoodRadius)
                                {
                                    if (histogram[nIndex] > value)
                                    {
                                        isPeak = false;
                                        // This break leaves only the dx loop; the dy and dz loops
                                        // end through their isPeak conditions.
                                        break;
                                    }
                                    dx++;
                                    nIndex++;
                                }
                                dy++;
                                ny += size;
                            }
                            dz++;
                            nz += plane;
                        }
                        // The 255 cap keeps the byte counter from wrapping to 0, the unlabeled
                        // value, and any further maxima are ignored.
                        if (isPeak && value >= threshold && _peakCount < byte.MaxValue)
                        {
                            _peakCount += 1;
                            labels[index] = _peakCount;
                            peakZ.Add(bz);
                            peakY.Add(by);
                            peakX.Add(bx);
                        }
                    }
                    bx++;
                    index++;
                }
                by++;
                yOffset += size;
            }
            bz++;
            zOffset += plane;
        }
        // All peaks are labeled before any growing starts, so a growing region stops at other
        // peaks' bins instead of relabeling them.
        for (int k = 0; k < peakZ.Count; k++)
        {
            if (_settings.EnableHueSplit)
            {
                // GrowPeak claims only bins still labeled 0, so peaks earlier in scan order take
                // contested bins first.
                GrowPeak(histogram, labels, peakZ[k], peakY[k], peakX[k]);
            }
            if (_settings.EnableNeighborFill)
            {
                bz = peakZ[k];
                by = peakY[k];
                bx = peakX[k];
                // Reads back the peak's own label from the flat index (z * size + y) * size + x.
                byte label = (byte)((labels + (peakZ[k] * _settings.HistogramSize + peakY[k]) * _settings.HistogramSize)[peakX[k]]);
                dz = -_neighborhoodRadius;
                nz = (bz + dz) * size * size;
                while (dz <= _neighborhoodRadius)
                {
                    dy = -_neighborhoodRadius;
                    ny = nz + (by + dy) * size;
                    while (dy <= _neighborhoodRadius)
                    {
                        dx = -_neighborhoodRadius;
                        nIndex = ny + bx + dx;
                        while (dx <= _neighborhoodRadius)
                        {
                            // Only the six face neighbors have squared offset 1, so the cube's
                            // edges and corners are left alone. These writes overwrite any
                            // existing label, including another peak's or one set by GrowPeak.
                            if (dz * dz + dy * dy + dx * dx == 1)
                            {
                                labels[nIndex] = label;
                            }
                            dx++;
                            nIndex++;
                        }
                        dy++;
                        ny += size;
                    }
                    dz++;
                    nz += size * size;
                }
            }
        }
    }

    /// <summary>
    /// Breadth-first flood fill over face-adjacent bins. Starting at the peak, each unlabeled
    /// neighbor whose count is at least MergeThreshold times the peak count receives the peak's
    /// label and joins the queue. The queue arrays hold 1000 entries and slots are never reused, so
    /// at most 999 bins beyond the peak are added. The fill stops when the queue empties or fills.
    /// </summary>
    protected unsafe void GrowPeak(double* histogram, byte* labels, int z, int y, int x)
    {
        int index = 0;
        int head, tail;
        int[] queueZ = new int[1000];
        int[] queueX = new int[1000];
        int[] queueY = new int[1000];
        head = 0;
        tail = 0;
        queueZ[tail] = z;
        queueY[tail] = y;
        queueX[tail] = x;
        index = (queueZ[tail] * _settings.HistogramSize + queueY[tail]) * _settings.HistogramSize + queueX[tail];
        tail++;
        double peakValue = histogram[index];
        int label = labels[index];
        // A peak count of 200 with MergeThreshold 0.5 gives 100, so a neighbor with 120 joins and
        // one with 90 does not. A MergeThreshold of 0 admits every reachable unlabeled bin, empty
        // ones included.
        double threshold = peakValue * _settings.MergeThreshold;
        do
        {
            index = (queueZ[head] * _settings.HistogramSize + queueY[head]) * _settings.HistogramSize + queueX[head] - 1;
            // The coordinate test comes first, so && short-circuits before labels is read at an
            // index that would wrap into another row or plane. Labeling at enqueue time keeps a
            // bin from entering the queue twice.
            if (queueX[head] - 1 >= 0 && labels[index] == 0 && histogram[index] >= threshold && tail < 1000)
            {
                labels[index] = (byte)label;
                queueZ[tail] = queueZ[head];
                queueY[tail] = queueY[head];
                queueX[tail] = queueX[head] - 1;
                tail++;
            }
            index = (queueZ[head] * _settings.HistogramSize + queueY[head]) * _settings.HistogramSize + queueX[head] + 1;
            if (queueX[head] + 1 < _settings.HistogramSize && labels[index] == 0 && histogram[index] >= threshold && tail < 1000)
            {
                labels[index] = (byte)label;
                queueZ[tail] = queueZ[head];
                queueY[tail] = queueY[head];
                queueX[tail] = queueX[head] + 1;
                tail++;
            }
            index = (queueZ[head] * _settings.HistogramSize + queueY[head] - 1) * _settings.HistogramSize + queueX[head];
            if (queueY[head] - 1 >= 0 && labels[index] == 0 && histogram[index] >= threshold && tail < 1000)
            {
                labels[index] = (byte)label;
                queueZ[tail] = queueZ[head];
                queueY[tail] = queueY[head] - 1;
                queueX[tail] = queueX[head];
                tail++;
            }
            index = (queueZ[head] * _settings.HistogramSize + queueY[head] + 1) * _settings.HistogramSize + queueX[head];
            if (queueY[head] + 1 < _settings.HistogramSize && labels[index] == 0 && histogram[index] >= threshold && tail < 1000)
            {
                labels[index] = (byte)label;
                queueZ[tail] = queueZ[head];
                queueY[tail] = queueY[head] + 1;
                queueX[tail] = queueX[head];
                tail++;
            }
            // The z neighbors step by a whole plane of size * size bins.
            index = ((queueZ[head] - 1) * _settings.HistogramSize + queueY[head]) * _settings.HistogramSize + queueX[head];
            if (queueZ[head] - 1 >= 0 && labels[index] == 0 && histogram[index] >= threshold && tail < 1000)
            {
                labels[index] = (byte)label;
                queueZ[tail] = queueZ[head] - 1;
                queueY[tail] = queueY[head];
                queueX[tail] = queueX[head];
                tail++;
            }
            index = ((queueZ[head] + 1) * _settings.HistogramSize + queueY[head]) * _settings.HistogramSize + queueX[head];
            if (queueZ[head] + 1 < _settings.HistogramSize && labels[index] == 0 && histogram[index] >= threshold && tail < 1000)
            {
                labels[index] = (byte)label;
                queueZ[tail] = queueZ[head] + 1;
                queueY[tail] = queueY[head];
                queueX[tail] = queueX[head];
                tail++;
            }
            // Advancing head dequeues the current bin. The loop ends once head catches up with
            // tail or either index reaches 1000.
            head++;
        }
        while (tail - head != 0 && tail < 1000 && head < 1000);
    }

    /// <summary>
    /// Empties every bin labeled 2 and relabels it 3, so later label reads see those bins as label
    /// 3 with zero count; covers all HistogramSize cubed bins.
    /// </summary>
    protected unsafe void ClearMarkedBins(double* histogram, byte* labels)
    {
        int index = 0;
        int count = _settings.HistogramSize * _settings.HistogramSize * _settings.HistogramSize;
        index = 0;
        while (index < count)
        {
            if (labels[index] == 2)
            {
                histogram[index] = 0.0;
                labels[index] = 3;
            }
            index++;
        }
    }

    /// <summary>
    /// Runs the whole segmentation for one object. It appends one ColorCluster per peak to
    /// clusters, writes cluster indices into clusterMap for the object's pixels, grows the
    /// clusters, records their contacts, and merges or deactivates them. clusters must be empty on
    /// entry, because labels become list indices by subtracting 1. clusterMap must hold -1 at every
    /// unassigned pixel, the value growing treats as free.
    /// </summary>
    public unsafe void FindColorClusters(int objectIndex, MotionMap map, ref List<ColorCluster> clusters, ref List<ColorCluster> mergedClusters, int* clusterMap, int* pixelBins, double* histogram, byte* labels, byte* image, short* objectMap, int mode)
    {
        int ci, offset, px, py, n;
        ColorCluster cluster;
        Rect rect;
        byte ch2;
        byte ch1;
        byte ch0;
        byte meanR;
        byte meanG;
        byte meanB;
        byte label;
        int largest;
        int secondLargest;
        double maxValue = 0.0;
        // Largest distance from a cluster's mean color that a grown pixel may have; the
        // seed-to-neighbor limit is the separate 18.0 below.
        double meanTolerance = 38.0;
        if (mode == 1 && objectIndex > map.MotionObjectsCount)
        {
            return;
        }
        _binWidth = 256.0 / (double)_settings.ValueWindowSize;
        int pos, end;
        MotionObject motionObject = map.motionObjects[objectIndex - 1];
        int pixelCount = motionObject.ObjectPixelsCount;
        rect = map.motionObjects[objectIndex - 1].GetRect();
        // Pinning &motionX[0] needs at least one coordinate, since indexing an empty array throws
        // IndexOutOfRangeException.
        fixed (short* xs = &motionObject.motionX[0])
        {
            fixed (short* ys = &motionObject.motionY[0])
            {
                this.BuildHistogram(histogram, labels, image, pixelBins, xs, ys, objectIndex, map, mode, ref maxValue);
                // FindPeaks must follow BuildHistogram, because it sets _peakCount and the labels
                // that the cluster loop and pixel lookup rely on.
                this.FindPeaks(histogram, labels, maxValue);
                int pixel = 0;
                label = 1;
                // Creates clusters for labels 1.._peakCount in order, so label L lives at index L
                // - 1. The label != 0 test ends the loop if the byte wraps: with 255 peaks, label
                // goes from 255 to 0.
                while ((int)label <= this._peakCount && label != 0)
                {
                    cluster = new ColorCluster();
                    cluster.objix = objectIndex;
                    cluster.x = 0.0;
                    cluster.y = 0.0;
                    cluster.r = 0.0;
                    cluster.g = 0.0;
                    cluster.b = 0.0;
                    cluster.mrg = -1;
                    cluster.active = true;
                    cluster.rad1 = 0.0;
                    cluster.x1 = 0.0;
                    cluster.y1 = 0.0;
                    cluster.r1 = 0.0;
                    cluster.g1 = 0.0;
                    cluster.b1 = 0.0;
                    // clpixPos0 marks the next listed pixel to expand from during growing;
                    // starting at 0 means every initially assigned pixel is expanded too.
                    cluster.clpixPos0 = 0;
                    clusters.Add(cluster);
                    label += 1;
                }
                n = 0;
                while (n < pixelCount)
                {
                    px = (int)xs[n];
                    py = (int)ys[n];
                    pixel = py * map.Width + px;
                    offset = pixel * 3;
                    ch0 = image[offset];
                    ch1 = (image + offset)[1];
                    ch2 = (image + offset)[2];
                    // The bin stored by BuildHistogram selects the pixel's label. Bins with label
                    // 0 leave the pixel unassigned for growing to claim.
                    label = labels[pixelBins[pixel]];
                    ci = (int)label - 1;
                    if ((int)label > 0)
                    {
                        clusterMap[pixel] = ci;
                        cluster = clusters[ci];
                        // Past 50000 listed pixels, a pixel still gets its clusterMap entry but is
                        // neither listed nor summed.
                        if (cluster.clpix.Count < 50000)
                        {
                            cluster.x1 += (double)px;
                            cluster.y1 += (double)py;
                            cluster.r1 += (double)((int)ch2);
                            cluster.g1 += (double)((int)ch1);
                            cluster.b1 += (double)((int)ch0);
                            cluster.clpix.Add(new PixelPoint(px, py));
                        }
                    }
                    n++;
                }
                ci = 0;
                while (ci < clusters.Count)
                {
                    cluster = clusters[ci];
                    // These mean colors are fixed here, before growing, and do not change while
                    // clusters grow. A cluster with no listed pixels gets 0.0 / 0, which is NaN.
                    cluster.rc = cluster.r1 / (double)cluster.clpix.Count;
                    cluster.gc = cluster.g1 / (double)cluster.clpix.Count;
                    cluster.bc = cluster.b1 / (double)cluster.clpix.Count;
                    ci++;
                }
                // adjacency[i, j] counts pixel contacts between clusters i and j seen during
                // growing, and it is kept symmetric.
                int[,] adjacency = new int[clusters.Count, clusters.Count];
                bool done;
                int activeCount;
                ColorCluster first, second;
                double tolerance, limit;
                for (int row = 0; row < clusters.Count; row++)
                {
                    for (int col = 0; col < clusters.Count; col++)
                    {
                        adjacency[row, col] = 0;
                    }
                }
                largest = 0;
                secondLargest = 0;
                done = false;
                // Each pass expands at most one pending pixel per cluster, so clusters advance in
                // step rather than one claiming a whole area first. The loop ends after a pass in
                // which no cluster had a pending pixel.
                while (!done)
                {
                    done = true;
                    ci = 0;
                    while (ci < clusters.Count)
                    {
                        cluster = clusters[ci];
                        pos = cluster.clpixPos0;
                        end = cluster.clpix.Count;
                        // A cluster is skipped once it is inactive, has expanded every listed
                        // pixel, or has reached 50000 listed pixels; with EnableRegionGrowing off,
                        // no growing happens at all.
                        if (_settings.EnableRegionGrowing && cluster.clpix.Count > 0 && cluster.active && end - pos != 0 && end < 50000 && pos < 50000)
                        {
                            done = false;
                            meanR = (byte)cluster.rc;
                            meanG = (byte)cluster.gc;
                            meanB = (byte)cluster.bc;
                            // The pixel being expanded is the seed, and each of its four neighbors
                            // is tested against the seed color and the cluster mean.
                            pixel = cluster.clpix[pos].Y * map.Width + cluster.clpix[pos].X;
                            offset = pixel * 3;
                            byte seed0 = image[offset];
                            byte seed1 = (image + offset)[1];
                            byte seed2 = (image + offset)[2];
                            pixel = cluster.clpix[pos].Y * map.Width + cluster.clpix[pos].X + 1;
                            // The column test keeps the right neighbor from wrapping onto the next
                            // row; the index computed above is used only after it passes.
                            if (cluster.clpix[pos].X + 1 < map.Width)
                            {
                                offset = pixel * 3;
                                ch0 = image[offset];
                                ch1 = (image + offset)[1];
                                ch2 = (image + offset)[2];
                                // A neighbor qualifies only if objectMap marks it as this object,
                                // it lies within 18 of the seed color and it lies within
                                // meanTolerance of the mean. A pixel 15 from the seed but 40 from
                                // the mean is rejected.
                                if (objectMap[pixel] == objectIndex && ClusterMerger.ColorDistance(seed2, seed1, seed0, ch2, ch1, ch0) < 18.0 && ClusterMerger.ColorDistance(meanR, meanG, meanB, ch2, ch1, ch0) < meanTolerance)
                                {
                                    // Free pixels (-1) are claimed, pixels of another cluster add
                                    // a contact, and pixels already in this cluster are ignored.
                                    if (clusterMap[pixel] == -1)
                                    {
                                        if (end < 50000)
                                        {
                                            cluster.clpix.Add(new PixelPoint(cluster.clpix[pos].X + 1, cluster.clpix[pos].Y));
                                            clusterMap[pixel] = ci;
                                            // end was the list length before the Add, so
                                            // clpix[end] is the point just appended.
                                            cluster.x1 += (double)cluster.clpix[end].X;
                                            cluster.y1 += (double)cluster.clpix[end].Y;
                                            cluster.r1 += (double)((int)ch2);
                                            cluster.g1 += (double)((int)ch1);
                                            cluster.b1 += (double)((int)ch0);
                                            end++;
                                        }
                                    }
                                    else if (ci != clusterMap[pixel])
                                    {
                                        // Each contact increments both mirror entries, so a long
                                        // shared border gives a large count.
                                        adjacency[ci, clusterMap[pixel]]++;
                                        adjacency[clusterMap[pixel], ci]++;
                                    }
                                }
                            }
                            pixel = cluster.clpix[pos].Y * map.Width + cluster.clpix[pos].X - 1;
                            if (cluster.clpix[pos].X - 1 >= 0)
                            {
                                offset = pixel * 3;
                                ch0 = image[offset];
                                ch1 = (image + offset)[1];
                                ch2 = (image + offset)[2];
                                if (objectMap[pixel] == objectIndex && ClusterMerger.ColorDistance(seed2, seed1, seed0, ch2, ch1, ch0) < 18.0 && ClusterMerger.ColorDistance(meanR, meanG, meanB, ch2, ch1, ch0) < meanTolerance)
                                {
                                    if (clusterMap[pixel] == -1)
                                    {
                                        if (end < 50000)
                                        {
                                            cluster.clpix.Add(new PixelPoint(cluster.clpix[pos].X - 1, cluster.clpix[pos].Y));
                                            clusterMap[pixel] = ci;
                                            cluster.x1 += (double)cluster.clpix[end].X;
                                            cluster.y1 += (double)cluster.clpix[end].Y;
                                            cluster.r1 += (double)((int)ch2);
                                            cluster.g1 += (double)((int)ch1);
                                            cluster.b1 += (double)((int)ch0);
                                            end++;
                                        }
                                    }
                                    else if (ci != clusterMap[pixel])
                                    {
                                        adjacency[ci, clusterMap[pixel]]++;
                                        adjacency[clusterMap[pixel], ci]++;
                                    }
                                }
                            }
                            // Down and up neighbors step by map.Width, and the Height and 0 tests
                            // keep them inside the image.
                            pixel = (cluster.clpix[pos].Y + 1) * map.Width + cluster.clpix[pos].X;
                            if (cluster.clpix[pos].Y + 1 < map.Height)
                            {
                                offset = pixel * 3;
                                ch0 = image[offset];
                                ch1 = (image + offset)[1];
                                ch2 = (image + offset)[2];
                                if (objectMap[pixel] == objectIndex && ClusterMerger.ColorDistance(seed2, seed1, seed0, ch2, ch1, ch0) < 18.0 && ClusterMerger.ColorDistance(meanR, meanG, meanB, ch2, ch1, ch0) < meanTolerance)
                                {
                                    if (clusterMap[pixel] == -1)
                                    {
                                        if (end < 50000)
                                        {
                                            cluster.clpix.Add(new PixelPoint(cluster.clpix[pos].X, cluster.clpix[pos].Y + 1));
                                            clusterMap[pixel] = ci;
                                            cluster.x1 += (double)cluster.clpix[end].X;
                                            cluster.y1 += (double)cluster.clpix[end].Y;
                                            cluster.r1 += (double)((int)ch2);
                                            cluster.g1 += (double)((int)ch1);
                                            cluster.b1 += (double)((int)ch0);
                                            end++;
                                        }
                                    }
                                    else if (ci != clusterMap[pixel])
                                    {
                                        adjacency[ci, clusterMap[pixel]]++;
                                        adjacency[clusterMap[pixel], ci]++;
                                    }
                                }
                            }
                            pixel = (cluster.clpix[pos].Y - 1) * map.Width + cluster.clpix[pos].X;
                            if (cluster.clpix[pos].Y - 1 >= 0)
                            {
                                offset = pixel * 3;
                                ch0 = image[offset];
                                ch1 = (image + offset)[1];
                                ch2 = (image + offset)[2];
                                if (objectMap[pixel] == objectIndex && ClusterMerger.ColorDistance(seed2, seed1, seed0, ch2, ch1, ch0) < 18.0 && ClusterMerger.ColorDistance(meanR, meanG, meanB, ch2, ch1, ch0) < meanTolerance)
                                {
                                    if (clusterMap[pixel] == -1)
                                    {
                                        if (end < 50000)
                                        {
                                            cluster.clpix.Add(new PixelPoint(cluster.clpix[pos].X, cluster.clpix[pos].Y - 1));
                                            clusterMap[pixel] = ci;
                                            cluster.x1 += (double)cluster.clpix[end].X;
                                            cluster.y1 += (double)cluster.clpix[end].Y;
                                            cluster.r1 += (double)((int)ch2);
                                            cluster.g1 += (double)((int)ch1);
                                            cluster.b1 += (double)((int)ch0);
                                            end++;
                                        }
                                    }
                                    else if (ci != clusterMap[pixel])
                                    {
                                        adjacency[ci, clusterMap[pixel]]++;
                                        adjacency[clusterMap[pixel], ci]++;
                                    }
                                }
                            }
                            // Advancing clpixPos0 marks the seed done, and the cluster keeps that
                            // position between passes.
                            pos++;
                            cluster.clpixPos0++;
                        }
                        ci++;
                    }
                }
                // The value 100 only forces the first round. Later rounds stop once two or fewer
                // clusters stay active or the tolerance passes 53, so at most 26 rounds run.
                activeCount = 100;
                for (tolerance = 28.0; activeCount > 2 && tolerance <= 53.0; tolerance += 1.0)
                {
                    for (int i = 0; i < clusters.Count; i++)
                    {
                        for (int j = i + 1; j < clusters.Count; j++)
                        {
                            if (adjacency[i, j] >= 1)
                            {
                                first = clusters[i];
                                second = clusters[j];
                                // x1 and y1 hold coordinate sums, so this compares summed
                                // positions. When the pair differs at least as much in Y as in X,
                                // the limit widens by 20%; tolerance 30 gives 36.
                                if (System.Math.Abs(first.x1 - second.x1) <= System.Math.Abs(first.y1 - second.y1))
                                {
                                    limit = tolerance * 1.2;
                                }
                                else
                                {
                                    limit = tolerance;
                                }
                                // Mean colors are recomputed from current sums and pixel counts,
                                // so unlike rc, gc and bc they include grown pixels.
                                if (first.active && second.active && ClusterMerger.ColorDistance((byte)(first.r1 / (double)first.clpix.Count), (byte)(first.g1 / (double)first.clpix.Count), (byte)(first.b1 / (double)first.clpix.Count), (byte)(second.r1 / (double)second.clpix.Count), (byte)(second.g1 / (double)second.clpix.Count), (byte)(second.b1 / (double)second.clpix.Count)) < limit)
                                {
                                    ClusterMerger.MergeClusters(motionObject, first, second, i, j, clusterMap, rect, map.Width);
                                    // After a merge, j's contacts move to i and j's row and column
                                    // are cleared. As a result j is never paired again, and i
                                    // inherits j's neighbors for this and later rounds.
                                    adjacency[i, j] = 0;
                                    adjacency[j, i] = 0;
                                    for (int k = 0; k < clusters.Count; k++)
                                    {
                                        if (k != i && k != j)
                                        {
                                            adjacency[i, k] += adjacency[j, k];
                                            adjacency[k, i] += adjacency[k, j];
                                            adjacency[j, k] = 0;
                                            adjacency[k, j] = 0;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Counts active clusters and finds the two largest pixel counts, inactive
                    // clusters included.
                    activeCount = 0;
                    largest = 0;
                    secondLargest = 0;
                    for (int k = 0; k < clusters.Count; k++)
                    {
                        first = clusters[k];
                        if (first.active)
                        {
                            activeCount++;
                        }
                        // A count equal to largest falls to the else branch, so two equally sized
                        // clusters make that size both largest and second largest.
                        if (first.clpix.Count > largest)
                        {
                            secondLargest = largest;
                            largest = first.clpix.Count;
                        }
                        else if (first.clpix.Count > secondLargest)
                        {
                            secondLargest = first.clpix.Count;
                        }
                    }
                    for (int k = 0; k < clusters.Count; k++)
                    {
                        first = clusters[k];
                        // Deactivates clusters with fewer than 3 pixels, under a tenth of the
                        // largest or under a fifth of the second largest; with 5000 and 2000, a
                        // cluster needs at least 500. activeCount was taken before this pruning,
                        // so the stop test sees its effect only one round later.
                        if (!first.active || (double)first.clpix.Count < 3.0 || (double)first.clpix.Count < 0.1 * (double)largest || (double)first.clpix.Count < 0.2 * (double)secondLargest)
                        {
                            first.active = false;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Uses the same binning as BuildHistogram: a +1 shift and channel 2 as the slowest axis.
    /// </summary>
    protected unsafe bool IsBinLabel(byte c0, byte c1, byte c2, byte* labels, byte label)
    {
        // _binWidth is set only by BuildHistogram and FindColorClusters, so bins here are
        // meaningful only after one of them has run.
        int bin0 = (int)((double)c0 / _binWidth) + 1;
        int bin1 = (int)((double)c1 / _binWidth) + 1;
        int bin2 = (int)((double)c2 / _binWidth) + 1;
        int index = (bin2 * _settings.HistogramSize + bin1) * _settings.HistogramSize + bin0;
        // True when the color's bin carries the given label; passing label 0 tests for an
        // unlabeled bin.
        return (int)labels[index] == (int)label;
    }
}
