/*
 * Computes per-cluster colour and position statistics from 3-byte pixel buffers (blue, green,
 * red), merges clusters, samples two row bands of an object, and scores the latest frame's
 * clusters against earlier frames of a track. Statistics are built by summing positions and
 * colours over masked pixels, then dividing by PixelCount. TrackLatestFrame gathers each frame's
 * Parts and passes them to SelectBestMatches. SelectBestMatches fills Hue, Saturation and
 * Brightness through ColorConverter.ToLab, scores the candidates, then calls SuppressWeakClusters
 * for torso and legs. ClusterId 0 marks a background cluster throughout.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.Analysis.ObjectIndexing;

public static class MotionFeatureExtractor2
{
    unsafe public static ClusterStatistics BuildBackgroundFeatures(Rectangle area, BackgroundImage background, int sampleCount)
    {
        var width = background.Background.Size.Width;
        // ClusterId 0 is what SelectBestMatches looks for when it checks candidates against
        // background colour.
        var stats = new ClusterStatistics
        {
            IsActive = true   ,
            ClusterId = 0
        };

        var xs = new List<int>();
        var ys = new List<int>();

        fixed (byte* pixels = &background.Background.Data[0])
        fixed (bool* isBackground = &background.IsBackground[0])
        {
            // The count covers the whole mask, not just area, so the row stride depends on the
            // image's total background.
            var backgroundCount = 0;
            for (int k = 0; k < background.IsBackground.Length; k++)
            {
                if (isBackground[k])
                    backgroundCount++;
            }

            // The +1 keeps the stride at least 1: with 300 background pixels and sampleCount 500,
            // 300/500+1 = 1 and every row is visited. With 10000 and 500 it is 21, so every 21st
            // row is read in full.
            var rowStep = backgroundCount / sampleCount + 1;

            var row = area.Top;

            while (row < area.Bottom)
            {
                for (var col = area.Left; col < area.Right; col++)
                {
                    // Buffers are row-major with three bytes per pixel, so pixel index p starts at
                    // byte 3p.
                    var pixel = row * width + col;
                    var offset = pixel * 3;

                    if (isBackground[pixel])
                    {
                        var blue = pixels[offset];
                        var green = (pixels + offset)[1];
                        var red = (pixels + offset)[2];
                        // These fields hold running sums here and become means only after the
                        // division below.
                        stats.MeanX           += col;
                        stats.MeanY            += row;
                        stats.MeanRed += red;
                        stats.MeanGreen += green;
                        stats.MeanBlue += blue;
                        xs.Add(col);
                        ys.Add(row);
                    }
                }

                row += rowStep;
            }
        }

        stats.SetPixels(xs, ys, xs.Count);
        // An empty selection leaves every mean at zero instead of dividing by zero.
        if (stats.PixelCount > 0)
        {
            stats.MeanRed /= stats.PixelCount;
            stats.MeanGreen /= stats.PixelCount;
            stats.MeanBlue /= stats.PixelCount;
            stats.MeanX         /= stats.PixelCount;
            stats.MeanY         /= stats.PixelCount;
        }

        return stats;
    }

    /// <summary>
    /// Collects every pixel inside region.Bounds whose map entry equals FrameIndex + 1, so
    /// FrameIndex 0 matches map value 1. The pixels buffer must use the map's width for its row
    /// layout.
    /// </summary>
    unsafe public static ClusterStatistics BuildRegionFeatures(byte* pixels, MotionRegion region)
    {
        var map = region.Map;
        int width = map.Width, _ = map.Height, label = region.FrameIndex + 1;
        Rectangle bounds = region.Bounds;
        var stats = new ClusterStatistics();
        var xs = new List<int>();
        var ys = new List<int>();
        fixed (short* objectMap = &map.motionObjectMap[0, 0])
        {
            for (int row = bounds.Top; row < bounds.Bottom; row++)
            {
                for (int col = bounds.Left; col < bounds.Right; col++)
                {
                    int pixel = row * width + col, offset = pixel * 3;
                    if (objectMap[pixel] == label)
                    {
                        var blue = pixels[offset];
                        var green = (pixels + offset)[1];
                        var red = (pixels + offset)[2];
                        stats.MeanX += col;
                        stats.MeanY += row;
                        stats.MeanRed += red;
                        stats.MeanGreen += green;
                        stats.MeanBlue += blue;
                        xs.Add(col);
                        ys.Add(row);
                    }
                }
            }
        }

        stats.SetPixels(xs, ys, xs.Count);
        if (stats.PixelCount > 0)
        {
            stats.MeanRed /= stats.PixelCount;
            stats.MeanGreen /= stats.PixelCount;
            stats.MeanBlue /= stats.PixelCount;
            stats.MeanX         /= stats.PixelCount;
            stats.MeanY         /= stats.PixelCount;
        }
        return stats;
    }

    /// <summary>
    /// Weighted merge: each mean times its pixel count gives a sum, the sums are added, then
    /// divided by the new total. Target 100 pixels at MeanX 10 plus source 50 at MeanX 40 gives
    /// (1000 + 2000) / 150 = 20.
    /// </summary>
    public static void MergeBlobs(List<ClusterStatistics> clusters, int targetIndex, int sourceIndex, int width, System.Windows.Rect bounds, byte[] labels)
    {
        var target = clusters[targetIndex];
        var source = clusters[sourceIndex];
        target.MeanX = target.MeanX * target.PixelCount + source.MeanX * source.PixelCount;
        target.MeanY = target.MeanY * target.PixelCount + source.MeanY * source.PixelCount;
        target.MeanRed = target.MeanRed * target.PixelCount + source.MeanRed * source.PixelCount;
        target.MeanGreen = target.MeanGreen * target.PixelCount + source.MeanGreen * source.PixelCount;
        target.MeanBlue = target.MeanBlue * target.PixelCount + source.MeanBlue * source.PixelCount;

        // Room is reserved first because the copy writes past the target's current PixelCount.
        target.EnsureCapacity(source.PixelCount);

        var sourcePos = 0;
        var targetPos = target.PixelCount;
        while (sourcePos < source.PixelCount)
        {
            target.PixelIndices[targetPos] = source.PixelIndices[sourcePos];
            target.PixelOffsets[targetPos] = source.PixelOffsets[sourcePos];
            // PixelOffsets is used as the row and PixelIndices as the column; each copied pixel is
            // relabelled to targetIndex + 1 in labels.
            var pixel = target.PixelOffsets[targetPos] * width + target.PixelIndices[targetPos];
            labels[pixel] = (byte)(targetIndex + 1);

            sourcePos++;
            targetPos++;
        }

        // The count is raised only after the copy, since targetPos started from the old count.
        target.PixelCount += source.PixelCount;
        target.MeanX /= target.PixelCount;
        target.MeanY /= target.PixelCount;
        target.MeanRed /= target.PixelCount;
        target.MeanGreen /= target.PixelCount;
        target.MeanBlue /= target.PixelCount;
        target.NormalizeToBounds(bounds);
        // The source is deactivated rather than removed, so list indices held elsewhere stay
        // valid.
        clusters[sourceIndex].IsActive = false;
    }

    /// <summary>
    /// Means receives samples from the upper band and Variances from the lower band; Height and
    /// Width count them. Each sample is five values: column/width, row/height, and red, green, blue
    /// divided by 255.
    /// </summary>
    unsafe public static ColorHistogram SamplePartFeatures(int objectIndex, ImageData image, Gardalor.Analysis.MotionMap map, int upperStart, int upperEnd, int lowerStart, int lowerEnd)
    {
        var histogram = new ColorHistogram();
        var width = map.Width;
        var height = map.Height;
        var box = map.motionObjects[objectIndex].Response;
        var top = (int) box.Top;
        var bottom = (int) box.Bottom;
        var left = (int) box.Left;
        var right = (int) box.Right;
        // Five slots per box pixel, enough for every pixel of the box.
        var capacity = (bottom - top) * (right - left) * 5;
        histogram.Means = new double[capacity];
        histogram.Variances = new double[capacity];
        var means = histogram.Means;
        var variances   = histogram.Variances;
        histogram.Height          = 0;
        histogram.Width = 0;
        fixed (byte* pixels = image.Data)
        {
            fixed (short* objectMap = &map.motionObjectMap[0, 0])
            {
                for (int row = top; row < bottom; row++)
                {
                    for (int col = left; col < right; col++)
                    {
                        int pixel  = row * width + col;
                        var offset = pixel * 3;
                        byte red, green, blue;
                        // Bands are row ranges measured from box.Top: with Top 100, upperStart 0
                        // and upperEnd 40, rows 100 to 139 count. A pixel inside both bands goes
                        // only to the upper one because of the else.
                        if (objectMap[pixel] == objectIndex + 1 && row >= box.Top + upperStart && row < box.Top + upperEnd && col >= box.Left && col < box.Right)
                        {
                            blue = pixels[offset];
                            green = (pixels + offset)[1];
                            red = (pixels + offset)[2];
                            // Each band stops accepting samples at 50000; later pixels are
                            // skipped.
                            if (histogram.Height < 50000)
                            {
                                var meansPos = histogram.Height * 5;
                                means[meansPos] = (double) col / width;
                                means[meansPos + 1] = (double) row / height;
                                means[meansPos + 2] = red     / 255.0;
                                means[meansPos + 3] = green     / 255.0;
                                means[meansPos + 4] = blue     / 255.0;
                                histogram.Height++;
                            }
                        }
                        else if (objectMap[pixel] == objectIndex + 1 && row >= box.Top + lowerStart && row < box.Top + lowerEnd && col >= box.Left && col < box.Right)
                        {
                            blue = pixels[offset];
                            green = (pixels + offset)[1];
                            red = (pixels + offset)[2];
                            if (histogram.Width < 50000)
                            {
                                var variancesPos = histogram.Width * 5;
                                variances[variancesPos] = (double) col / width;
                                variances[variancesPos + 1] = (double) row / height;
                                variances[variancesPos + 2] = red     / 255.0;
                                variances[variancesPos + 3] = green     / 255.0;
                                variances[variancesPos + 4] = blue     / 255.0;
                                histogram.Width++;
                            }
                        }
                    }
                }
            }
        }

        return histogram;
    }

    /// <summary>
    /// Finds the highest-scoring active cluster of the given part, then deactivates the others
    /// whose score is below both that best and their own penalty. With scores 0.3 and 0.05, a
    /// penalty of 0.1 drops the second and 0.02 keeps it. If no score exceeds 0, nothing changes.
    /// </summary>
    private static void SuppressWeakClusters(List<ClusterStatistics> clusters, double[] scores, double[] penalties, HumanIndex.HumanParts part)
    {
        var best = 0.0;
        var bestIndex = -1;
        for (int k = 0; k < clusters.Count; k++)
        {
            if (clusters[k].IsActive && clusters[k].ClusterId == (byte) part && scores[k] > best)
            {
                best = scores[k];
                bestIndex = k;
            }
        }

        for (int k = 0; k < clusters.Count; k++)
        {
            if (clusters[k].IsActive && clusters[k].ClusterId == (byte) part && scores[k] < best && scores[k] < penalties[k] && k != bestIndex)
            {
                clusters[k].IsActive = false;
            }
        }
    }

    public static AbstractIndex TrackLatestFrame(TrackGroup group)
    {
        // Without a group or holder there is nothing to track, so null is returned.
        if (group == null || group.holder == null)
            return null;

        var history = new List<List<ClusterStatistics>>();
        foreach (var frame in group.holder)
        {
            var index = (MacroscopIndex) frame.Index;
            var parts = new List<ClusterStatistics>();
            foreach (var cluster in index.Pattern.Parts)
            {
                // The stored part objects themselves are collected, so the Lab conversion in
                // SelectBestMatches writes into them.
                parts.Add(cluster);
            }
            history.Add(parts);
        }

        var matches = SelectBestMatches(history);
        var last = (MacroscopIndex) group.holder[group.holder.Count - 1].Index;
        
        // The result takes IsPrimary and the pattern flags from the last frame; only Parts comes
        // from matching. A single-frame holder yields an empty Parts list.
        var result = new MacroscopIndex(last.IsPrimary);
        result.Pattern = new HumanIndex
        {
            IsComplete = last.Pattern.IsComplete,
            IsFlagged = last.Pattern.IsFlagged,
            Score = last.Pattern.Score
        };
        result.Pattern.Parts = matches;

        return result;
    }

    public static List<ClusterStatistics> SelectBestMatches(List<List<ClusterStatistics>> frames)
    {
        var result = new List<ClusterStatistics>();
        // Matching needs the latest frame plus at least one earlier frame.
        if (frames.Count < 2)
            return result;
        foreach (var frame in frames)
        {
            foreach (var cluster in frame)
            {
                ColorConverter.ToLab(cluster.MeanRed, cluster.MeanGreen, cluster.MeanBlue, ref cluster.Hue, ref cluster.Saturation, ref cluster.Brightness);
            }
        }

        var latest = frames[frames.Count - 1];
        List<ClusterStatistics> candidates = new List<ClusterStatistics>();
        foreach (var cluster in latest)
        {
            // Suppression changes IsActive on these new objects, not on the latest frame's
            // clusters.
            candidates.Add(new ClusterStatistics(cluster));
        }

        var previousCount = frames.Count - 1;
        var scores = new double[candidates.Count];
        var penalties = new double[candidates.Count];
        for (int k = 0; k < candidates.Count; k++)
        {
            var candidate = candidates[k];
            // Background and inactive candidates are not scored and keep score and penalty 0.
            if (candidate.IsActive && candidate.ClusterId != 0)
            {
                // Only earlier frames are compared; previousCount excludes the latest.
                for (var frameIndex = 0; frameIndex < previousCount; frameIndex++)
                {
                    double best = 0.0;
                    foreach (var other in frames[frameIndex])
                    {
                        if (other.IsActive && candidate.ClusterId == other.ClusterId && other.ClusterId != 0)
                        {
                            var colorDistance = ColorConversion.EuclideanDistance(candidate.Saturation, candidate.Brightness, candidate.Hue, other.Saturation, other.Brightness, other.Hue);
                            var distance = Math.Sqrt((candidate.NormalizedX - other.NormalizedX) * (candidate.NormalizedX - other.NormalizedX) + (candidate.NormalizedY - other.NormalizedY) * (candidate.NormalizedY - other.NormalizedY));
                            // Gaussian likelihood with spatial scale 0.5 and colour scale 10,
                            // peaking at 1/(2π·5) ≈ 0.0318. Colour distance 10 at the same
                            // position gives 0.0318·e^-0.5 ≈ 0.019, above the 0.01 cut; distance
                            // 20 gives 0.0318·e^-2 ≈ 0.0043, below it.
                            var probability = Math.Exp(-0.5 * (Math.Pow(distance / 0.5, 2) + Math.Pow(colorDistance / 10.0, 2))) / (2.0 * Math.PI * 0.5 * 10.0);

                            if (probability > best)
                                best = probability;
                        }
                    }

                    // Scores are averaged over earlier frames, so matching every frame at the peak
                    // gives about 0.0318; missing every frame adds 0.1 penalty.
                    if (best > 0.01)
                        scores[k] += best / previousCount;
                    else
                        penalties[k] += 0.1 / previousCount;
                }

                // A candidate whose colour lies within 15 of any background cluster gains 0.05
                // penalty; otherwise the penalty drops by 0.02 and may go negative, so a zero
                // score then survives suppression.
                bool matchesBackground;
                {
                    matchesBackground = false;
                    foreach (var background in candidates)
                    {
                        if (background.ClusterId == 0 && ColorConversion.EuclideanDistance(candidate.Saturation, candidate.Brightness, candidate.Hue, background.Saturation, background.Brightness, background.Hue) < 15.0)
                            matchesBackground = true;
                    }

                    if (matchesBackground)
                        penalties[k] += 0.05;
                    else
                        penalties[k] -= 0.02;
                }
            }
        }

        // Only torso and legs clusters are thinned; other part ids keep their IsActive state.
        SuppressWeakClusters(candidates, scores, penalties, HumanIndex.HumanParts.Torso);
        SuppressWeakClusters(candidates, scores, penalties, HumanIndex.HumanParts.Legs);
        // Deactivated candidates are still returned, so callers must check IsActive.
        result.AddRange(candidates);
        return result;

    }
}
