/*
 * Splits a moving object's area into colour clusters and then prunes them. The Clusterizer
 * delegate, chosen by SetMethod, runs Clusterize. Clusterize cuts the object's topology into one
 * or two regions tagged with channel numbers 0 to 3, builds a hue-saturation histogram for each
 * region over the pinned image bytes, and pulls clusters from it. It can then add up to five
 * background clusters with channel 0 and normalizes every cluster against the object's rectangle.
 * The static filters overwrite each cluster's Hue, Saturation and Brightness with ToLab values,
 * merge near-duplicates and deactivate object clusters by votes. RemoveInactive and
 * RemoveBackground shrink the list, and CalibrateNorms turns pixel counts into per-channel shares.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using Gardalor;
using Gardalor.Analysis;
using Gardalor.Analysis.Clustering;

/// <summary>
/// Marked unsafe because the region and background steps hand raw byte pointers to the histogram
/// and extractors; the instance holds only the Clusterizer delegate, and the filtering steps are
/// static.
/// </summary>
public unsafe class MotionClusterer
{
    /// <summary>
    /// Number of value classes each hue bin is split into; ValueClassBounds holds one more entry
    /// than this.
    /// </summary>
    private const int HistogramValueClasses = 8;
    /// <summary>
    /// Class k covers values from ValueClassBounds[k] up to but not including
    /// ValueClassBounds[k+1], so the classes widen toward high values: 8 values wide at the bottom,
    /// 65 at the top.
    /// </summary>
    private static readonly int[] ValueClassBounds = { 0, 8, 16, 31, 51, 81, 131, 191, 256 };
    /// <summary>
    /// Filled once by the static constructor, mapping every byte 0 to 255 to its class index 0 to
    /// 7.
    /// </summary>
    private static readonly byte[] ValueClassLookup = new byte[256];
    /// <summary>
    /// Cap on clusters taken from the background image, independent of the clusterCount asked for
    /// the object.
    /// </summary>
    private const int BackgroundClusterCount = 5;

    /// <summary>
    /// Set by SetMethod; callers invoke it with the object index, image, map, topology, cluster
    /// limit and an optional background, and get the object clusters followed by the background
    /// copies.
    /// </summary>
    public ClusterizationHandler Clusterizer;

    static MotionClusterer()
    {
        // Walks every byte value once, stepping cls when i reaches the next bound: 30 stays in
        // class 2, 31 enters class 3, 100 lands in class 5 and 255 in class 7. The last bound,
        // 256, is never reached, so cls + 1 never passes the end of the array.
        int i = 0;
        byte cls = 0;
        for (; i <= 255; i++)
        {
            if (i == ValueClassBounds[cls + 1])
            {
                cls++;
            }
            ValueClassLookup[i] = cls;
        }
    }

    public MotionClusterer()
    {
        // Installs the default handler so Clusterizer is set as soon as the object exists.
        SetMethod(ClusterizationMethod.Galmetra);
    }

    public void SetMethod(ClusterizationMethod method)
    {
        // Galmetra and Centroids share one handler, and only GalmetraDarkColors selects
        // dark-colour extraction; any other value reaches the throw and leaves Clusterizer as it
        // was.
        switch (method)
        {
            case ClusterizationMethod.Galmetra:
            case ClusterizationMethod.Centroids:
                this.Clusterizer = new ClusterizationHandler(this.ClusterizeDefault);
                return;
            case ClusterizationMethod.GalmetraDarkColors:
                this.Clusterizer = new ClusterizationHandler(this.ClusterizeDarkColors);
                return;
        }
        throw new Exception("Неверный метод");
    }

    /// <summary>
    /// Both adapters only reorder the arguments to fit the delegate and fix the darkColors flag.
    /// </summary>
    private List<ClusterStatistics> ClusterizeDefault(int objectIndex, ImageData image, MotionMap map, ObjectTopology topology, int clusterCount, BackgroundImage background)
    {
        return this.Clusterize(objectIndex, image, map, topology, background, clusterCount, false);
    }

    private List<ClusterStatistics> ClusterizeDarkColors(int objectIndex, ImageData image, MotionMap map, ObjectTopology topology, int clusterCount, BackgroundImage background)
    {
        return this.Clusterize(objectIndex, image, map, topology, background, clusterCount, true);
    }

    private List<ClusterStatistics> Clusterize(int objectIndex, ImageData image, MotionMap map, ObjectTopology topology, BackgroundImage background, int clusterCount, bool darkColors)
    {
        var result = new List<ClusterStatistics>();
        // The array is empty for a topology of none of the handled types, and then only background
        // clusters can come back.
        var regions = this.SplitIntoRegions(topology);
        byte* data;
        // The image bytes stay pinned while regions are extracted through the pointer; Map and
        // FrameIndex are filled in here because SplitIntoRegions leaves them unset.
        fixed (byte* byteDataP = image.Data)
        {
            data = byteDataP;
            for (int index = 0; index < regions.Length; index++)
            {
                regions[index].Map = map;
                regions[index].FrameIndex = objectIndex;
                var regionClusters = this.ClusterizeRegion(data, regions[index], clusterCount, darkColors);
                result.AddRange(regionClusters);
            }
        }
        var backgroundClusters = new List<ClusterStatistics>();
        if (background != null)
        {
            // Topology bounds are in image pixels, and scaling maps them onto the background,
            // which may be another size: a 640-wide image with a 320-wide background gives scaleX
            // 0.5, so X 100 becomes 50 and a width of 60 becomes 30.
            double scaleX = (double)background.Background.Size.Width / image.Size.Width;
            double scaleY = (double)background.Background.Size.Height / image.Size.Height;
            var backgroundRegion = new MotionRegion
            {
                Bounds = new Rectangle(
                                    (int)Math.Round(topology.GetBounds().X * scaleX),
                                    (int)Math.Round(topology.GetBounds().Y * scaleY),
                                    (int)Math.Round(topology.GetBounds().Width * scaleX),
                                    (int)Math.Round(topology.GetBounds().Height * scaleY)),
                Map = map,
                FrameIndex = objectIndex
            };
            backgroundClusters = this.ClusterizeBackground(background, backgroundRegion, BackgroundClusterCount, darkColors);
        }
        // Object and background clusters alike are normalized against the rectangle of the object
        // at objectIndex in the map.
        foreach (ClusterStatistics cluster in result)
        {
            cluster.NormalizeToBounds(map.motionObjects[objectIndex].GetRect());
        }
        foreach (ClusterStatistics cluster in backgroundClusters)
        {
            cluster.NormalizeToBounds(map.motionObjects[objectIndex].GetRect());
        }
        // Background clusters are appended as copies with ClusterId 0 after all object clusters,
        // so the object clusters come first in the result.
        foreach (ClusterStatistics cluster in backgroundClusters)
        {
            var copy = new ClusterStatistics(cluster) { ClusterId = 0 };
            result.Add(copy);
        }
        return result;
    }

    private MotionRegion[] SplitIntoRegions(ObjectTopology topology)
    {
        var bounds = topology.GetBounds();
        // Checks run in order, and a later match replaces the array built by an earlier one; an
        // unmatched topology yields an empty array.
        MotionRegion[] regions = new MotionRegion[0];
        var cell = topology as GridCell;
        if (cell != null)
        {
            // Row and Column are offsets from the top of the bounds: the upper band (channel 2)
            // runs from Row to Column and the lower band (channel 3) from Column to the bottom.
            // With Y 10, Row 5, Column 40 and height 100, the upper band starts at Y 15 with
            // height 35 and the lower at Y 50 with height 60; rows above Row fall in neither.
            var upper = new MotionRegion
            {
                Channel = 2,
                Bounds = new Rectangle(
                                    (int)bounds.X,
                                    (int)bounds.Y + cell.Row,
                                    (int)bounds.Width,
                                    cell.Column - cell.Row)
            };
            var lower = new MotionRegion
            {
                Channel = 3,
                Bounds = new Rectangle(
                                    (int)bounds.X, 
                                    (int)bounds.Y + cell.Column, 
                                    (int)bounds.Width,
                                    (int)bounds.Height - cell.Column)
            };
            regions = new[] { upper, lower };
        }
        if (topology is RectTopology)
        {
            // Channel 1 takes the whole rectangle, with fractional bounds truncated by the int
            // casts.
            var whole = new MotionRegion
            {
                Channel = 1,
                Bounds = new Rectangle(
                                    (int)bounds.X,
                                    (int)bounds.Y,
                                    (int)bounds.Width,
                                    (int)bounds.Height)
            };
            regions = new[] { whole };
        }
        if (topology is MotionTopology)
        {
            // Same whole rectangle as the RectTopology case but tagged channel 0.
            var motion = new MotionRegion
                    {
                        Channel = 0,
                        Bounds = new Rectangle(
                                            (int)bounds.X,
                                            (int)bounds.Y,
                                            (int)bounds.Width,
                                            (int)bounds.Height)
                    };
            regions = new[] { motion };
        }
        return regions;
    }

    private List<ClusterStatistics> ClusterizeRegion(byte* data, MotionRegion region, int maxClusters, bool darkColors)
    {
        var stats = MotionFeatureExtractor2.BuildRegionFeatures(data, region);
        // The bin count grows with region size, so small regions get coarse hue bins: 1000 pixels
        // give 105 bins about 3.4 degrees wide. From 3550 pixels up, the cap of 360 keeps bins at
        // 1 degree.
        int binCount = (stats.PixelCount / 10) + 5;
        binCount = binCount > 360 ? 360 : binCount;
        double binWidth = 360d / binCount;
        var histogram = new HueSaturationHistogram(
                                region.Map.Width,
                                region.Map.Height,
                                data, 
                                stats, 
                                binWidth, 
                                HistogramValueClasses, 
                                ValueClassLookup);
        var clusters = new List<ClusterStatistics>(maxClusters);
        // Ids from 1 are handed to the extractor, but ClusterId is overwritten with the region's
        // channel below, so returned clusters carry the channel and not their extraction order.
        byte clusterId = 1;
        // Runs until the histogram's score drops to zero or maxClusters non-empty clusters are
        // found; a cluster with no pixels is discarded and its id tried again. A maxClusters of
        // zero or less returns an empty list.
        while (clusterId <= maxClusters && histogram.Score() > 0)
        {
            // darkColors only chooses which extractor runs; both receive the same arguments.
            var cluster = darkColors ? 
                          MotionFeatureExtractor.ComputeNormalizedHueValueStatistics(histogram, ValueClassBounds, clusterId, region.Map.Width, region.Map.Height, data, stats, clusterId)
                        : MotionFeatureExtractor.ExtractHueValueStatistics(histogram, ValueClassBounds, clusterId, region.Map.Width, region.Map.Height, data, stats, clusterId);
            cluster.ObjectIndex = region.FrameIndex;
            cluster.IsActive = true;
            cluster.ClusterId = region.Channel;
            if (cluster.PixelCount > 0)
            {
                clusters.Add(cluster);
                clusterId++;
            }
        }
        return clusters;
    }

    private List<ClusterStatistics> ClusterizeBackground(BackgroundImage background, MotionRegion region, int maxClusters, bool darkColors)
    {
        // Repeats the caller's null check so the method returns an empty list when called on its
        // own.
        if (background == null)
        {
            return new List<ClusterStatistics>();
        }
        var clusters = new List<ClusterStatistics>(maxClusters);
        int width = background.Background.Size.Width;
        int height = background.Background.Size.Height;
        // Features come from the scaled region bounds on the background; the 1000 is passed
        // through as it stands.
        var stats = MotionFeatureExtractor2.BuildBackgroundFeatures(region.Bounds, background, 1000);
        // Pins from the first element, so an empty background data array throws here.
        fixed (byte* data = &background.Background.Data[0])
        {
            // Coarser than the object histogram: one bin per 40 pixels plus 5, capped at 180 bins
            // of 2 degrees. 2000 pixels give 55 bins about 6.5 degrees wide, and the cap is
            // reached at 7000 pixels.
            int binCount = (stats.PixelCount / 40) + 5;
            binCount = binCount > 180 ? 180 : binCount;
            double binWidth = 360d / binCount;
            // The literal 8 matches HistogramValueClasses, and the same lookup table is shared.
            var histogram = new HueSaturationHistogram(width, height, data, stats, binWidth, 8, ValueClassLookup);
            byte clusterId = 1;
            while (clusterId <= maxClusters && histogram.Score() > 0)
            {
                var cluster = darkColors
                              ? MotionFeatureExtractor.ComputeNormalizedHueValueStatistics(
                                  histogram, 
                                  ValueClassBounds, 
                                  clusterId,
                                  width,
                                  height,
                                  data, 
                                  stats,
                                  clusterId)
                              : MotionFeatureExtractor.ExtractHueValueStatistics(
                                histogram,
                                ValueClassBounds,
                                clusterId,
                                width,
                                height,
                                data,
                                stats,
                                clusterId);
                cluster.ObjectIndex = region.FrameIndex;
                cluster.IsActive = true;
                // Channel 0 marks a background cluster for the filters and for RemoveBackground.
                cluster.ClusterId = 0;
                if (cluster.PixelCount > 0)
                {
                    clusters.Add(cluster);
                    clusterId++;
                }
            }
        }
        return clusters;
    }

    /// <summary>
    /// Channels 2 and 3 are the two object bands and the only candidates for deactivation; 0, 1 and
    /// any other id go into the comparison set, so whole-object and motion clusters count like
    /// background here.
    /// </summary>
    public static void FilterClusters(List<ClusterStatistics> clusters, MotionObject motionObject, bool noMerge = false)
    {
        var objectClusters = new List<ClusterStatistics>();
        var otherClusters = new List<ClusterStatistics>();
        foreach (var cluster in clusters)
        {
            if (cluster.ClusterId == 2 || cluster.ClusterId == 3)
            {
                objectClusters.Add(cluster);
            }
            else
            {
                otherClusters.Add(cluster);
            }
        }
        FilterClusters(objectClusters, otherClusters, motionObject, noMerge);
    }

    private static void FilterClusters(
        List<ClusterStatistics> objectClusters,
        List<ClusterStatistics> otherClusters,
        MotionObject motionObject,
        bool noMerge = false)
    {
        // ToLab overwrites Hue, Saturation and Brightness with values computed from the means, and
        // every distance below is measured on those fields.
        foreach (var cluster in objectClusters)
        {
            ColorConverter.ToLab(
                cluster.MeanRed,
                cluster.MeanGreen,
                cluster.MeanBlue,
                ref cluster.Hue,
                ref cluster.Saturation,
                ref cluster.Brightness);
        }
        foreach (var cluster in otherClusters)
        {
            ColorConverter.ToLab(
                cluster.MeanRed,
                cluster.MeanGreen,
                cluster.MeanBlue,
                ref cluster.Hue,
                ref cluster.Saturation,
                ref cluster.Brightness);
        }
        // With noMerge set, merging is skipped and the span vote below applies instead.
        if (!noMerge)
        {
            MergeSimilar(objectClusters);
            MergeSimilar(otherClusters);
        }
        // Walks backwards, so a cluster deactivated here no longer counts toward the same-channel
        // totals of the clusters checked after it, which sit earlier in the list.
        for (int i = objectClusters.Count - 1; i >= 0; i--)
        {
            byte index = (byte)i;
            if (!objectClusters[index].IsActive)
            {
                continue;
            }
            double keepVotes = 0;
            double dropVotes = 0;
            // Integer midpoint of the object's x range: MinX 20 and MaxX 61 give 40.
            int centerX = motionObject.MinX + (motionObject.MaxX - motionObject.MinX) / 2;
            // Only in noMerge mode does a cluster whose PixelIndices reach both sides of the
            // centre column earn a keep vote; PixelIndices are read as x coordinates, as in the
            // centre test below.
            if (noMerge && objectClusters[index].PixelIndices.Min() < centerX && objectClusters[index].PixelIndices.Max() > centerX)
            {
                keepVotes++;
            }
            byte other = 0;
            // Each active comparison cluster closer than 15 adds one drop vote, and closer than 6
            // adds two.
            while (other < otherClusters.Count)
            {
                if (otherClusters[other].IsActive)
                {
                    double distance = ColorConversion.EuclideanDistance(
                        objectClusters[index].Hue,
                        objectClusters[index].Saturation,
                        objectClusters[index].Brightness,
                        otherClusters[other].Hue,
                        otherClusters[other].Saturation,
                        otherClusters[other].Brightness);
                    if (distance < 15)
                    {
                        dropVotes++;
                    }
                    if (distance < 6)
                    {
                        dropVotes++;
                    }
                }
                other++;
            }
            // Size votes: above 20% of the object's pixels keeps, below 2% drops. With 5000 object
            // pixels, more than 1000 earns a keep and fewer than 100 a drop.
            if (objectClusters[index].PixelCount > motionObject.ObjectPixelsCount * 0.2)
            {
                keepVotes++;
            }
            if (objectClusters[index].PixelCount < motionObject.ObjectPixelsCount * 0.02)
            {
                dropVotes++;
            }
            // The central box spans 46 to 54 percent of the width and 40 to 50 percent of the
            // height from the object's min corner; one pixel inside is enough for a keep vote.
            // With MinX 0 and width 100, x runs from 46 to 54 inclusive.
            int centerLeft = motionObject.MinX + (int)(0.46 * motionObject.GetRect().Width);
            int centerRight = motionObject.MinX + (int)(0.54 * motionObject.GetRect().Width);
            int centerTop = motionObject.MinY + (int)(0.4 * motionObject.GetRect().Height);
            int centerBottom = motionObject.MinY + (int)(0.5 * motionObject.GetRect().Height);
            bool coversCenter = false;
            for (int pixelCount = objectClusters[index].PixelIndices.Length, pixel = 0; pixel < pixelCount; pixel++)
            {
                int px = objectClusters[index].PixelIndices[pixel];
                int py = objectClusters[index].PixelOffsets[pixel];
                if (px >= centerLeft && px <= centerRight && py >= centerTop && py <= centerBottom)
                {
                    coversCenter = true;
                }
            }
            if (coversCenter)
            {
                keepVotes++;
            }
            // Counts active clusters sharing this cluster's channel, itself included, and finds
            // the largest pixel count among them.
            int sameChannelCount = 0;
            int maxPixelCount = 0;
            other = 0;
            while (other < objectClusters.Count)
            {
                if (objectClusters[other].IsActive && objectClusters[other].ClusterId == objectClusters[index].ClusterId)
                {
                    if (objectClusters[other].PixelCount > maxPixelCount)
                    {
                        maxPixelCount = objectClusters[other].PixelCount;
                    }
                    sameChannelCount++;
                }
                other++;
            }
            // Protections: the only active cluster of its channel is never dropped, nor the
            // largest in any channel other than 3; a cluster tied with the largest counts as
            // largest.
            if (sameChannelCount <= 1)
            {
                dropVotes = 0;
            }
            if (maxPixelCount == objectClusters[index].PixelCount && objectClusters[index].ClusterId != 3)
            {
                dropVotes = 0;
            }
            // Dropping needs a strict majority. A cluster holding 1% of the pixels beside one
            // comparison cluster at distance 5 gets 3 drop votes to 0 keep votes and is
            // deactivated unless protected.
            if (dropVotes > 0 && dropVotes > keepVotes)
            {
                objectClusters[index].IsActive = false;
            }
        }
    }

    /// <summary>
    /// Same steps as the private overload, but it always merges and votes on Density instead of
    /// size and centre coverage; with allowDrop false it still converts and merges but deactivates
    /// nothing.
    /// </summary>
    public static void FilterClusters(List<ClusterStatistics> objectClusters, List<ClusterStatistics> otherClusters, bool allowDrop)
    {
        foreach (var cluster in objectClusters)
        {
            ColorConverter.ToLab(
                cluster.MeanRed,
                cluster.MeanGreen,
                cluster.MeanBlue,
                ref cluster.Hue,
                ref cluster.Saturation,
                ref cluster.Brightness);
        }
        foreach (var cluster in otherClusters)
        {
            ColorConverter.ToLab(
                cluster.MeanRed,
                cluster.MeanGreen,
                cluster.MeanBlue,
                ref cluster.Hue,
                ref cluster.Saturation,
                ref cluster.Brightness);
        }
        MergeSimilar(objectClusters);
        MergeSimilar(otherClusters);
        for (int i = objectClusters.Count - 1; i >= 0; i--)
        {
            byte index = (byte)i;
            if (!objectClusters[index].IsActive)
            {
                continue;
            }
            double keepVotes = 0;
            double dropVotes = 0;
            byte other = 0;
            while (other < otherClusters.Count)
            {
                if (otherClusters[other].IsActive)
                {
                    double distance = ColorConversion.EuclideanDistance(
                        objectClusters[index].Hue,
                        objectClusters[index].Saturation,
                        objectClusters[index].Brightness,
                        otherClusters[other].Hue,
                        otherClusters[other].Saturation,
                        otherClusters[other].Brightness);
                    if (distance < 15)
                    {
                        dropVotes++;
                    }
                    if (distance < 6)
                    {
                        dropVotes++;
                    }
                }
                other++;
            }
            // Density votes: above 0.3 keeps, below 0.1 adds one drop and below 0.05 a second. A
            // density of 0.04 next to a comparison cluster at distance 10 gives 3 drop votes.
            if (objectClusters[index].Density > 0.3)
            {
                keepVotes++;
            }
            if (objectClusters[index].Density < 0.1)
            {
                dropVotes++;
            }
            if (objectClusters[index].Density < 0.05)
            {
                dropVotes++;
            }
            int sameChannelCount = 0;
            double maxDensity = 0;
            other = 0;
            while (other < objectClusters.Count)
            {
                if (objectClusters[other].IsActive && objectClusters[other].ClusterId == objectClusters[index].ClusterId)
                {
                    if (objectClusters[other].Density > maxDensity)
                    {
                        maxDensity = objectClusters[other].Density;
                    }
                    sameChannelCount++;
                }
                other++;
            }
            if (sameChannelCount <= 1)
            {
                dropVotes = 0;
            }
            if (!allowDrop)
            {
                dropVotes = 0;
            }
            // Same protection as by pixel count, here for the highest density outside channel 3.
            if (maxDensity == objectClusters[index].Density && objectClusters[index].ClusterId != 3)
            {
                dropVotes = 0;
            }
            if (dropVotes > 0 && dropVotes > keepVotes)
            {
                objectClusters[index].IsActive = false;
            }
        }
    }

    /// <summary>
    /// Greedy pairwise merge within one ClusterId at distance below 15 on the Hue, Saturation and
    /// Brightness fields, so the Lab conversion must run first. The combined object replaces slot
    /// i, and later comparisons use its merged colour: if A absorbs B, then C is measured against
    /// AB. An absorbed cluster stays in the list, inactive, until RemoveInactive.
    /// </summary>
    public static void MergeSimilar(List<ClusterStatistics> clusters)
    {
        for (int i = 0; i < clusters.Count; i++)
        {
            int index = (byte)i;
            if (!clusters[index].IsActive)
            {
                continue;
            }
            for (int other = i + 1; other < clusters.Count; other++)
            {
                if (clusters[other].IsActive && other != index && clusters[other].ClusterId == clusters[index].ClusterId
                    && ColorConversion.EuclideanDistance(
                        clusters[index].Hue,
                        clusters[index].Saturation,
                        clusters[index].Brightness,
                        clusters[other].Hue,
                        clusters[other].Saturation,
                        clusters[other].Brightness) < 15)
                {
                    clusters[index] = new ClusterStatistics(clusters[index], clusters[other]);
                    clusters[other].IsActive = false;
                }
            }
        }
    }

    /// <summary>
    /// Only active channel-3 clusters are examined, so they are always compared against active
    /// channel-2 clusters.
    /// </summary>
    public static void SuppressDuplicatesAcrossChannels(List<ClusterStatistics> clusters)
    {
        for (int i = 0; i < clusters.Count; i++)
        {
            int index = (byte)i;
            if (!clusters[index].IsActive || clusters[index].ClusterId != 3)
            {
                continue;
            }
            int oppositeChannel;
            if (clusters[index].ClusterId == 2)
            {
                oppositeChannel = 3;
            }
            else
            {
                oppositeChannel = 2;
            }
            for (int other = 0; other < clusters.Count; other++)
            {
                if (clusters[other].IsActive && other != index && clusters[other].ClusterId == oppositeChannel)
                {
                    double distance = ColorConversion.EuclideanDistance(
                                        clusters[index].Hue,
                                        clusters[index].Saturation,
                                        clusters[index].Brightness,
                                        clusters[other].Hue,
                                        clusters[other].Saturation,
                                        clusters[other].Brightness);
                    // The count is recomputed for every pair, so removals made so far are
                    // reflected. Because it includes the cluster itself and removal needs more
                    // than one, the last active channel-3 cluster is never removed here.
                    int sameChannelCount = 0;
                    for (int k = 0; k < clusters.Count; k++)
                    {
                        if (clusters[k].IsActive && clusters[k].ClusterId == clusters[index].ClusterId)
                        {
                            sameChannelCount++;
                        }
                    }
                    // Uses a looser threshold of 18 than merging's 15; the break stops at the
                    // first match.
                    if (distance < 18 && sameChannelCount > 1)
                    {
                        clusters[index].IsActive = false;
                        break;
                    }
                }
            }
        }
    }

    public static void RemoveInactive(List<ClusterStatistics> clusters)
    {
        // Runs backwards so RemoveAt never shifts an element that is still to be visited.
        for (int i = clusters.Count - 1; i >= 0; i--)
        {
            if (!clusters[i].IsActive)
            {
                clusters.RemoveAt(i);
            }
        }
    }
    public static void RemoveBackground(List<ClusterStatistics> clusters)
    {
        for (int i = clusters.Count - 1; i >= 0; i--)
        {
            // Removes by channel 0 whether or not the cluster is active.
            if (clusters[i].ClusterId == 0)
            {
                clusters.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// The norms of the clusters (калибровка норм): each active cluster's density becomes its share of the active
    /// pixels of its part, so the densities of each part add up to 1 and objects of any size compare.
    /// </summary>
    public static void CalibrateNorms(List<ClusterStatistics> clusters)
    {
        var totals = new Dictionary<int, int>();
        foreach (var cluster in clusters)
        {
            if (!cluster.IsActive)
                continue;
            int total;
            // TryGetValue leaves total at 0 for the first active cluster of a channel.
            totals.TryGetValue(cluster.ClusterId, out total);
            totals[cluster.ClusterId] = total + cluster.PixelCount;
        }
        foreach (var cluster in clusters)
        {
            // IsActive is tested first, so no lookup is made for a channel that has only inactive
            // clusters and therefore no key. The zero guard avoids dividing when all active counts
            // are 0, and inactive clusters keep their old density. Channel 2 clusters with 300 and
            // 100 pixels get 0.75 and 0.25.
            if (cluster.IsActive && totals[cluster.ClusterId] > 0)
                cluster.Density = (double)cluster.PixelCount / totals[cluster.ClusterId];
        }
    }

    /// <summary>The norms last saved: copies of the clusters of the object last put in the base.</summary>
    public static List<ClusterStatistics> SavedNorms = new List<ClusterStatistics>();

    /// <summary>
    /// Saves the norms of the clusters of an object that is already in the base (SavedNorms), as copies, so later
    /// changes to its clusters leave them as they were.
    /// </summary>
    public static void SaveClusterNorms(List<ClusterStatistics> clusters)
    {
        // Replaces the whole static list instead of appending, so it is shared by every instance;
        // an empty or all-inactive input leaves it empty.
        SavedNorms = clusters.Where(c => c.IsActive).Select(c => new ClusterStatistics(c)).ToList();
    }

    /// <summary>
    /// Puts each active body cluster on the part its centre lies on: above the torso's lower edge (0.46875 of the
    /// object's height, where a person's cell splits) the torso, below it the legs.
    /// </summary>
    public static void RefineBodyParts(List<ClusterStatistics> clusters)
    {
        foreach (var cluster in clusters)
        {
            if (cluster.IsActive && (cluster.ClusterId == 2 || cluster.ClusterId == 3))
                cluster.ClusterId = cluster.NormalizedY < 0.46875 ? 2 : 3;
        }
    }
}
