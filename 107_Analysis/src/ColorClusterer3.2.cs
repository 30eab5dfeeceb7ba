/*
 * Splits one moving object's pixels into at most four colour clusters, in two ways. ClusterObject
 * grows clusters greedily by RGB and position distance, then repeatedly merges similar neighbours
 * through ClusterMerger. ClusterObjectByBaseColor seeds clusters by calibration base colour and
 * position, reassigns every pixel over five refinement passes, and hands the result to
 * ColorSegmenter. Both read pixel coordinates from the object's motionX/motionY arrays and BGR
 * bytes from the frame, and keep per-cluster sums of coordinates and channels from which means are
 * derived. Both end with the same pruning and a trim to the largest four clusters.
 */
using Gardalor.Analysis;
using System;
using System.Collections.Generic;
using System.Windows;

public unsafe class ColorClusterer3
{
    /// <summary>
    /// The clusters list is read and written: any clusters already in it act as candidates, new
    /// ones are appended, and on return it holds the survivors. objectNumber is 1-based, hence the
    /// objectNumber - 1 indexing into motionObjects.
    /// </summary>
    public void ClusterObject(int objectNumber, ref List<ColorCluster> clusters, ref List<ColorCluster> otherClusters, int* objectMap, int* auxiliaryMap, double* auxiliaryValues, byte* auxiliaryMask, byte* frame, short* auxiliaryMotion, int auxiliaryValue, MotionMap motionMap)
    {
        int clusterIndex;
        int pixelX;
        int pixelY;
        int pixelIndex;
        ColorCluster cl;
        Rect rect;
        byte red;
        byte green;
        byte blue;
        int largestCount;
        int secondCount;
        MotionObject motionObject = motionMap.motionObjects[objectNumber - 1];
        rect = motionMap.motionObjects[objectNumber - 1].GetRect();
        int top = (int)rect.Top;
        int bottom = (int)rect.Bottom;
        // A pixel can join a cluster only if its squared RGB distance is below 8100, meaning a
        // Euclidean distance under 90.
        double maxColorDistance = 90 * 90;
        // The squared object height is divided as an integer by 16. For a height of 40: 1600 / 16
        // = 100, so a pixel must lie within 10 pixels of a centroid to join it.
        double maxPositionDistance = (top - bottom) * (top - bottom) / 16;
        int maxClusters;
        // Pinning motionX and motionY keeps the raw pointers valid while the loops index them up
        // to ObjectPixelsCount.
        fixed (short* pixelsX = &motionObject.motionX[0])
        {
            fixed (short* pixelsY = &motionObject.motionY[0])
            {
                for (pixelIndex = 0; pixelIndex < motionMap.motionObjects[objectNumber - 1].ObjectPixelsCount; pixelIndex++)
                {
                    ColorCluster nearest = null;
                    double bestColorDistance = double.MaxValue;
                    double bestPositionDistance = double.MaxValue;
                    pixelX = pixelsX[pixelIndex];
                    pixelY = pixelsY[pixelIndex];
                    // The frame is 3 bytes per pixel in blue, green, red order with a row stride
                    // of Width * 3. For pixel (2,1) at width 10 the bytes are 36, 37 and 38.
                    blue = frame[(pixelY * motionMap.Width + pixelX) * 3 + 0];
                    green = frame[(pixelY * motionMap.Width + pixelX) * 3 + 1];
                    red = frame[(pixelY * motionMap.Width + pixelX) * 3 + 2];
                    foreach (ColorCluster candidate in clusters)
                    {
                        double colorDistance = (double)SquaredDistance((byte)candidate.bc, (byte)candidate.gc, (byte)candidate.rc, blue, green, red);
                        double positionDistance = SquaredPositionDistance(pixelX, pixelY, (int)candidate.x, (int)candidate.y);
                        // A candidate replaces the current best only if it is strictly closer in
                        // both colour and position. A candidate closer in colour but farther away
                        // is passed over. The first candidate always wins because both bests start
                        // at MaxValue.
                        if (colorDistance < bestColorDistance && positionDistance < bestPositionDistance)
                        {
                            bestColorDistance = colorDistance;
                            bestPositionDistance = positionDistance;
                            nearest = candidate;
                        }
                    }
                    // With an empty list, nearest stays null and both bests stay at MaxValue, so
                    // control always reaches the new-cluster branch and nearest is never
                    // dereferenced.
                    if (bestColorDistance < maxColorDistance && bestPositionDistance < maxPositionDistance)
                    {
                        nearest.x1 += pixelX;
                        nearest.y1 += pixelY;
                        nearest.r1 += red;
                        nearest.g1 += green;
                        nearest.b1 += blue;
                        nearest.clpix.Add(new PixelPoint(pixelX, pixelY));
                        // x1, y1, r1, g1 and b1 are running sums, so dividing by the pixel count
                        // gives the running mean. The chained assignments keep the r/rc/sr copies
                        // of each channel mean equal.
                        nearest.x = nearest.x1 / nearest.clpix.Count;
                        nearest.y = nearest.y1 / nearest.clpix.Count;
                        nearest.sr = nearest.r = nearest.rc = nearest.r1 / nearest.clpix.Count;
                        nearest.sg = nearest.g = nearest.gc = nearest.g1 / nearest.clpix.Count;
                        nearest.sb = nearest.b = nearest.bc = nearest.b1 / nearest.clpix.Count;
                    }
                    else
                    {
                        nearest = new ColorCluster();
                        nearest.objix = objectNumber;
                        nearest.mrg = -1;
                        nearest.active = true;
                        nearest.x1 = pixelX;
                        nearest.y1 = pixelY;
                        nearest.r1 = red;
                        nearest.g1 = green;
                        nearest.b1 = blue;
                        nearest.clpix.Add(new PixelPoint(pixelX, pixelY));
                        nearest.x = nearest.x1 / nearest.clpix.Count;
                        nearest.y = nearest.y1 / nearest.clpix.Count;
                        nearest.sr = nearest.r = nearest.rc = nearest.r1 / nearest.clpix.Count;
                        nearest.sg = nearest.g = nearest.gc = nearest.g1 / nearest.clpix.Count;
                        nearest.sb = nearest.b = nearest.bc = nearest.b1 / nearest.clpix.Count;
                        clusters.Add(nearest);
                    }
                }
                int mergeLimit = 100;
                double colorThreshold = 28.0;
                // mergeLimit stays at 100 in this method, so the sweep ends when colorThreshold
                // passes 53. It runs 26 times, loosening the colour limit by one each pass.
                while (mergeLimit > 2 && colorThreshold <= 53.0)
                {
                    for (int firstIndex = 0; firstIndex < clusters.Count; ++firstIndex)
                    {
                        for (int secondIndex = firstIndex + 1; secondIndex < clusters.Count; ++secondIndex)
                        {
                            // Only pairs whose base-colour numbers are at most 1 apart in
                            // BaseColorDistance are considered. The numbers come from
                            // BaseColorTable looked up with each cluster's sr, sg and sb means.
                            if (CalibrationFolder.BaseColorDistance[(int)CalibrationFolder.BaseColorTable[(int)clusters[firstIndex].sr, (int)clusters[firstIndex].sg, (int)clusters[firstIndex].sb], (int)CalibrationFolder.BaseColorTable[(int)clusters[secondIndex].sr, (int)clusters[secondIndex].sg, (int)clusters[secondIndex].sb]] <= 1)
                            {
                                ColorCluster first = clusters[firstIndex];
                                ColorCluster second = clusters[secondIndex];
                                double threshold;
                                // The comparison uses the sums x1 and y1 rather than the means.
                                // When the pair differs no more in x-sum than in y-sum, the colour
                                // limit is raised by 20%. For colorThreshold 30 that gives 36.
                                if (Math.Abs(first.x1 - second.x1) <= Math.Abs(first.y1 - second.y1))
                                {
                                    threshold = colorThreshold * 1.2;
                                }
                                else
                                {
                                    threshold = colorThreshold;
                                }
                                // Both clusters must still be active. Their mean colours,
                                // truncated to bytes, must be closer than half the threshold: with
                                // threshold 36, ColorDistance must be below 18. Their centroids
                                // must also be within the same squared position limit used for
                                // growing.
                                if (first.active && second.active && ClusterMerger.ColorDistance((byte)(first.r1 / first.clpix.Count), (byte)(first.g1 / first.clpix.Count), (byte)(first.b1 / first.clpix.Count), (byte)(second.r1 / second.clpix.Count), (byte)(second.g1 / second.clpix.Count), (byte)(second.b1 / second.clpix.Count)) < threshold / 2.0 && SquaredPositionDistance((int)first.x, (int)first.y, (int)second.x, (int)second.y) < maxPositionDistance)
                                {
                                    // Merge receives both clusters, their list indices, the object
                                    // map, the object rectangle and the frame width.
                                    ClusterMerger.Merge(motionObject, first, second, firstIndex, secondIndex, objectMap, rect, motionMap.Width);
                                }
                            }
                        }
                    }
                    ++colorThreshold;
                }
            }
        }
        // Finds the largest and second-largest pixel counts among active clusters only. For counts
        // 500, 200 and 30 this gives 500 and 200.
        largestCount = 0;
        secondCount = 0;
        for (clusterIndex = 0; clusterIndex < clusters.Count; ++clusterIndex)
        {
            cl = clusters[clusterIndex];
            if (cl.active)
            {
                if (cl.clpix.Count > largestCount)
                {
                    secondCount = largestCount;
                    largestCount = cl.clpix.Count;
                }
                else if (cl.clpix.Count > secondCount)
                {
                    secondCount = cl.clpix.Count;
                }
            }
        }
        for (int index = 0; index < clusters.Count; ++index)
        {
            cl = clusters[index];
            if (cl.clpix.Count > 0)
            {
                // Means are refreshed from the sums before pruning. sr, sg and sb are left as last
                // set.
                cl.x = cl.x1 / cl.clpix.Count;
                cl.y = cl.y1 / cl.clpix.Count;
                cl.r = cl.r1 / cl.clpix.Count;
                cl.g = cl.g1 / cl.clpix.Count;
                cl.b = cl.b1 / cl.clpix.Count;
            }
            // A cluster is dropped if it is inactive, has fewer than 3 pixels, has under 10% of
            // the largest count, or has under 20% of the second. With 500/200/30, the 30-pixel
            // cluster fails both the 50 and 40 limits.
            if (!cl.active || cl.clpix.Count < 3 || cl.clpix.Count < 0.1 * largestCount || cl.clpix.Count < 0.2 * secondCount)
            {
                clusters.RemoveAt(index);
                // Stepping the index back after RemoveAt makes the element that shifted into this
                // slot get checked.
                --index;
            }
        }
        maxClusters = 4;
        // Each round removes the cluster with the fewest pixels until four remain. Because the
        // test is strict, the first of several equally small clusters is the one removed.
        while (clusters.Count > maxClusters)
        {
            int smallest = 0;
            pixelIndex = 0;
            while (pixelIndex < clusters.Count)
            {
                if (clusters[smallest].clpix.Count > clusters[pixelIndex].clpix.Count)
                {
                    smallest = pixelIndex;
                }
                ++pixelIndex;
            }
            clusters.RemoveAt(smallest);
        }
    }

    /// <summary>
    /// frame is a managed byte array here but is indexed the same way, 3 bytes per pixel in BGR
    /// order.
    /// </summary>
    public void ClusterObjectByBaseColor(int objectNumber, ref List<ColorCluster> clusters, ref List<ColorCluster> otherClusters, int* objectMap, int* auxiliaryMap, double* auxiliaryValues, byte* auxiliaryMask, byte[] frame, short* auxiliaryMotion, int auxiliaryValue, MotionMap motionMap)
    {
        MotionObject motionObject = motionMap.motionObjects[objectNumber - 1];
        int clusterIndex;
        int pixelX;
        int pixelY;
        int pixelIndex;
        ColorCluster cl;
        Rect rect = motionMap.motionObjects[objectNumber - 1].GetRect();
        byte red;
        byte green;
        byte blue;
        int largestCount;
        int secondCount;
        int top = (int)rect.Top;
        int bottom = (int)rect.Bottom;
        // The squared position limit is the squared height divided as an integer by 25, with a
        // floor of 5. A height of 40 gives 64, or 8 pixels. A height of 10 gives 4, which is
        // raised to 5.
        double maxPositionDistance = Math.Max(5, (top - bottom) * (top - bottom) / 25);
        int refinementPasses = 5;
        int maxClusters;
        List<List<ColorCluster>> segments;
        fixed (short* pixelsX = &motionObject.motionX[0])
        {
            fixed (short* pixelsY = &motionObject.motionY[0])
            {
                for (pixelIndex = 0; pixelIndex < motionMap.motionObjects[objectNumber - 1].ObjectPixelsCount; pixelIndex++)
                {
                    ColorCluster nearest = null;
                    double bestPositionDistance = double.MaxValue;
                    pixelX = pixelsX[pixelIndex];
                    pixelY = pixelsY[pixelIndex];
                    blue = frame[(pixelY * motionMap.Width + pixelX) * 3 + 0];
                    green = frame[(pixelY * motionMap.Width + pixelX) * 3 + 1];
                    red = frame[(pixelY * motionMap.Width + pixelX) * 3 + 2];
                    // The pixel's base colour comes from the calibration table indexed by red,
                    // green, blue. Only clusters created with the same BaseColorNum are candidates
                    // for it.
                    byte baseColor = CalibrationFolder.BaseColorTable[(int)red, (int)green, (int)blue];
                    foreach (var candidate in clusters)
                    {
                        double positionDistance = SquaredPositionDistance(pixelX, pixelY, (int)candidate.x, (int)candidate.y);
                        if (candidate.BaseColorNum == baseColor && positionDistance < bestPositionDistance)
                        {
                            bestPositionDistance = positionDistance;
                            nearest = candidate;
                        }
                    }
                    // If no same-base cluster exists, nearest is null but bestPositionDistance is
                    // still MaxValue. The first test therefore fails and the Count check is
                    // short-circuited. A cluster holding 50000 pixels stops taking more, so
                    // further pixels start new clusters.
                    if (bestPositionDistance < maxPositionDistance && nearest.clpix.Count < 50000)
                    {
                        nearest.x1 += pixelX;
                        nearest.y1 += pixelY;
                        nearest.r1 += red;
                        nearest.g1 += green;
                        nearest.b1 += blue;
                        nearest.clpix.Add(new PixelPoint(pixelX, pixelY));
                        nearest.x = nearest.sx = nearest.x1 / nearest.clpix.Count;
                        nearest.y = nearest.sy = nearest.y1 / nearest.clpix.Count;
                        nearest.sr = nearest.r = nearest.rc = nearest.r1 / nearest.clpix.Count;
                        nearest.sg = nearest.g = nearest.gc = nearest.g1 / nearest.clpix.Count;
                        nearest.sb = nearest.b = nearest.bc = nearest.b1 / nearest.clpix.Count;
                    }
                    else
                    {
                        nearest = new ColorCluster();
                        nearest.objix = objectNumber;
                        nearest.mrg = -1;
                        nearest.active = true;
                        nearest.x1 = pixelX;
                        nearest.y1 = pixelY;
                        nearest.r1 = red;
                        nearest.g1 = green;
                        nearest.b1 = blue;
                        nearest.clpix.Add(new PixelPoint(pixelX, pixelY));
                        nearest.x = nearest.sx = nearest.x1 / nearest.clpix.Count;
                        nearest.y = nearest.sy = nearest.y1 / nearest.clpix.Count;
                        nearest.sr = nearest.r = nearest.rc = nearest.r1 / nearest.clpix.Count;
                        nearest.sg = nearest.g = nearest.gc = nearest.g1 / nearest.clpix.Count;
                        nearest.sb = nearest.b = nearest.bc = nearest.b1 / nearest.clpix.Count;
                        nearest.BaseColorNum = baseColor;
                        clusters.Add(nearest);
                    }
                }
                // Each refinement pass empties every cluster's pixels and sums but keeps its
                // centroid and sr/sg/sb. The previous pass's means therefore serve as fixed
                // references while all pixels are reassigned.
                for (int pass = 0; pass < refinementPasses; ++pass)
                {
                    foreach (ColorCluster cluster in clusters)
                    {
                        cluster.clpix.Clear();
                        cluster.x1 = 0.0;
                        cluster.y1 = 0.0;
                        cluster.r1 = 0.0;
                        cluster.g1 = 0.0;
                        cluster.b1 = 0.0;
                    }
                    pixelIndex = 0;
                    while (pixelIndex < motionMap.motionObjects[objectNumber - 1].ObjectPixelsCount)
                    {
                        ColorCluster nearest = null;
                        double bestColorDistance = double.MaxValue;
                        double bestPositionDistance = double.MaxValue;
                        pixelX = pixelsX[pixelIndex];
                        pixelY = pixelsY[pixelIndex];
                        blue = frame[(pixelY * motionMap.Width + pixelX) * 3 + 0];
                        green = frame[(pixelY * motionMap.Width + pixelX) * 3 + 1];
                        red = frame[(pixelY * motionMap.Width + pixelX) * 3 + 2];
                        foreach (ColorCluster candidate in clusters)
                        {
                            // Clusters deactivated at the end of an earlier pass are skipped as
                            // candidates but stay in the list until pruning.
                            if (candidate.active)
                            {
                                double colorDistance = (double)CalibrationFolder.ColorDistance((byte)candidate.sb, (byte)candidate.sg, (byte)candidate.sr, blue, green, red);
                                double positionDistance = SquaredPositionDistance(pixelX, pixelY, (int)candidate.x, (int)candidate.y);
                                // Only clusters within the position limit compete, and among them
                                // the lowest CalibrationFolder.ColorDistance wins. Unlike the
                                // first method, position only gates; it does not rank.
                                if (colorDistance < bestColorDistance && positionDistance < maxPositionDistance)
                                {
                                    bestColorDistance = colorDistance;
                                    bestPositionDistance = positionDistance;
                                    nearest = candidate;
                                }
                            }
                        }
                        // A pixel joins only when the calibration colour distance is below 1.0.
                        // Otherwise, including when no candidate was in range, it starts a new
                        // cluster. Means are not updated per pixel here.
                        if (bestColorDistance < 1.0 && bestPositionDistance < maxPositionDistance)
                        {
                            nearest.x1 += pixelX;
                            nearest.y1 += pixelY;
                            nearest.r1 += red;
                            nearest.g1 += green;
                            nearest.b1 += blue;
                            nearest.clpix.Add(new PixelPoint(pixelX, pixelY));
                        }
                        else
                        {
                            // A cluster created mid-pass gets only its sums and first pixel. Its
                            // centroid and mean colours are filled in by the loop that follows the
                            // pass.
                            nearest = new ColorCluster();
                            nearest.objix = objectNumber;
                            nearest.mrg = -1;
                            nearest.active = true;
                            nearest.x1 = pixelX;
                            nearest.y1 = pixelY;
                            nearest.r1 = red;
                            nearest.g1 = green;
                            nearest.b1 = blue;
                            nearest.clpix.Add(new PixelPoint(pixelX, pixelY));
                            clusters.Add(nearest);
                        }
                        ++pixelIndex;
                    }
                    // Clusters that received no pixels in this pass are deactivated. The rest get
                    // their centroid and mean colours recomputed from the new sums, ready for the
                    // next pass.
                    foreach (ColorCluster cluster in clusters)
                    {
                        if (cluster.clpix.Count == 0)
                        {
                            cluster.active = false;
                        }
                        else
                        {
                            cluster.x = cluster.sx = cluster.x1 / cluster.clpix.Count;
                            cluster.y = cluster.sy = cluster.y1 / cluster.clpix.Count;
                            cluster.sr = cluster.r = cluster.rc = cluster.r1 / cluster.clpix.Count;
                            cluster.sg = cluster.g = cluster.gc = cluster.g1 / cluster.clpix.Count;
                            cluster.sb = cluster.b = cluster.bc = cluster.b1 / cluster.clpix.Count;
                        }
                    }
                }
                // Segment receives the refined clusters, the frame size, the object number and the
                // frame, and returns the segment lists through the out parameter.
                ColorSegmenter.Segment(clusters, motionMap.Width, motionMap.Height, objectNumber, frame, out segments);
            }
        }
        // Same pruning as ClusterObject: the top two active counts set relative size limits for
        // removal.
        largestCount = 0;
        secondCount = 0;
        for (clusterIndex = 0; clusterIndex < clusters.Count; ++clusterIndex)
        {
            cl = clusters[clusterIndex];
            if (cl.active)
            {
                if (cl.clpix.Count > largestCount)
                {
                    secondCount = largestCount;
                    largestCount = cl.clpix.Count;
                }
                else if (cl.clpix.Count > secondCount)
                {
                    secondCount = cl.clpix.Count;
                }
            }
        }
        for (int index = 0; index < clusters.Count; ++index)
        {
            cl = clusters[index];
            if (cl.clpix.Count > 0)
            {
                cl.x = cl.x1 / cl.clpix.Count;
                cl.y = cl.y1 / cl.clpix.Count;
                cl.r = cl.r1 / cl.clpix.Count;
                cl.g = cl.g1 / cl.clpix.Count;
                cl.b = cl.b1 / cl.clpix.Count;
            }
            // For example, if the two largest counts are 800 and 100, a 70-pixel cluster survives:
            // it clears 80 only if it has at least 80, so it is dropped. A 90-pixel cluster passes
            // both the 80 and 20 limits.
            if (!cl.active || cl.clpix.Count < 3 || cl.clpix.Count < 0.1 * largestCount || cl.clpix.Count < 0.2 * secondCount)
            {
                clusters.RemoveAt(index);
                --index;
            }
        }
        maxClusters = 4;
        // Trims to four clusters by repeatedly removing the first cluster with the smallest pixel
        // count.
        while (clusters.Count > maxClusters)
        {
            int smallest = 0;
            pixelIndex = 0;
            while (pixelIndex < clusters.Count)
            {
                if (clusters[smallest].clpix.Count > clusters[pixelIndex].clpix.Count)
                {
                    smallest = pixelIndex;
                }
                ++pixelIndex;
            }
            clusters.RemoveAt(smallest);
        }
    }

    /// <summary>
    /// Returns the integer sum of squared per-channel differences. For (10,20,30) and (13,24,30)
    /// this is 9 + 16 + 0 = 25. The largest possible value, 3 × 255², fits easily in an int.
    /// </summary>
    private static int SquaredDistance(byte x1, byte y1, byte z1, byte x2, byte y2, byte z2)
    {
        int delta = (int)x2 - (int)x1;
        int sum = delta * delta;
        int next = (int)y2 - (int)y1;
        int total = sum + next * next;
        next = (int)z2 - (int)z1;
        return total + next * next;
    }

    /// <summary>
    /// Works in double so large coordinate differences cannot overflow. For (0,0) and (3,4) it
    /// returns 25.
    /// </summary>
    private static double SquaredPositionDistance(int x1, int y1, int x2, int y2)
    {
        double dx = (double)x2 - x1;
        double dy = (double)y2 - y1;
        return dx * dx + dy * dy;
    }
}
