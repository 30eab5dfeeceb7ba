/*
 * Picks a small representative subset of pattern indexes for a search, and repacks image rows.
 * SelectRepresentativeIndexes sorts the patterns into ordinary, automatic cross-camera and manual
 * cross-camera sets and deserializes their indexes. With fewer than six grouped indexes it returns
 * the manual indexes plus the results of a two-group clustering; otherwise it clusters the grouped
 * indexes into three groups, retrying with greedy seeds if the first pass fails.
 * CalcRoundTypeGroups builds the distance matrix either from VideoIndex colour data or from
 * Pattern descriptors, chosen by the first grouped index, and passes it to a k-medoids routine
 * whose cluster index list is appended to results. ImageRepacker.PrepareFrame removes row padding
 * from a 3-byte-per-pixel frame in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Gardalor;
using Gardalor.Analysis;
using System.Runtime.InteropServices;

using Gardalor.Archiving.InteractiveSearch;

/// <summary>
/// Chooses which deserialized pattern indexes are passed on as examples for a search.
/// </summary>
public class IndexSelector : IDescriptorFactory
{
    /// <summary>
    /// groupedPatternIndexes is replaced by a new list rather than appended to; entries of -1 from
    /// clustering are skipped and the other entries are used as positions in allPatternsIndexes.
    /// </summary>
    public void SelectRepresentativeIndexes(List<IndexatorPattern> allPatterns, ref List<AbstractIndex> groupedPatternIndexes)
    {
        List<AbstractIndex> allPatternsIndexes = new List<AbstractIndex>();
        MacroscopIndex firstIndex = null;
        List<IndexatorPattern> allPatternsSucceededInGroupingThem = new List<IndexatorPattern>();
        List<IndexatorPattern> allCrosscameraPatternsWithAutoObjectSelection = new List<IndexatorPattern>();
        List<IndexatorPattern> allCrosscameraPatternsWithManualObjectSelection = new List<IndexatorPattern>();

        foreach (var pattern in allPatterns)
        {
            // Cross-camera patterns are set aside here and deserialized later, hand-drawn ones
            // into the manual set and the rest into the automatic set.
            if (pattern.IsStartedCrossCameraPatterns)
            {
                if (pattern.IsDrawnManually)
                    allCrosscameraPatternsWithManualObjectSelection.Add(pattern);
                else
                    allCrosscameraPatternsWithAutoObjectSelection.Add(pattern);
                continue;
            }

            AbstractIndex pindex = pattern.GetDeserializedIndex();
            if (pindex != null)
            {
                allPatternsIndexes.Add(pindex);
                // Every deserialized index is cast to MacroscopIndex, so any other index type
                // throws here; the first one found later decides which distance method
                // CalcRoundTypeGroups uses.
                if (firstIndex == null) firstIndex = (MacroscopIndex)pindex;
                // This list and allPatternsIndexes grow together, so their counts stay equal.
                allPatternsSucceededInGroupingThem.Add(pattern);
            }
        }

        bool isCrossCameraSearch = allCrosscameraPatternsWithManualObjectSelection.Count > 0;
        // Example: with 2 manual and 2 automatic cross-camera patterns, isCrossCameraSearch is
        // true and 2 < 3, so the automatic ones are left out; with no manual patterns the
        // automatic ones are always grouped.
        bool shouldGroupAutoselectedPatterns = allCrosscameraPatternsWithAutoObjectSelection.Count >= 3 || (!isCrossCameraSearch);

        if (shouldGroupAutoselectedPatterns)
        {
            foreach (var pattern in allCrosscameraPatternsWithAutoObjectSelection)
            {
                AbstractIndex pindex = pattern.GetDeserializedIndex();
                if (pindex != null)
                {
                    allPatternsIndexes.Add(pindex);
                    if (firstIndex == null) firstIndex = (MacroscopIndex)pindex;
                    allPatternsSucceededInGroupingThem.Add(pattern);
                }
            }
        }

        // Below six grouped indexes the manual cross-camera indexes are returned as they are,
        // together with whatever the two-group clustering yields.
        if (allPatternsSucceededInGroupingThem.Count < 6)
        {
            groupedPatternIndexes = new List<AbstractIndex>();
            foreach (var pattern in allCrosscameraPatternsWithManualObjectSelection)
            {
                AbstractIndex pindex = pattern.GetDeserializedIndex();
                if (pindex != null)
                {
                    groupedPatternIndexes.Add(pindex);
                }
            }

            // With three or fewer automatic cross-camera patterns, the manual indexes are
            // collected afresh, so each appears once.
            if (allCrosscameraPatternsWithAutoObjectSelection.Count <= 3)
            {
                groupedPatternIndexes.Clear();
                foreach (var pattern in allCrosscameraPatternsWithManualObjectSelection)
                {
                    AbstractIndex pindex = pattern.GetDeserializedIndex();
                    if (pindex != null)
                    {
                        groupedPatternIndexes.Add(pindex);
                    }
                }
            }

            if (shouldGroupAutoselectedPatterns && firstIndex != null)
            {
                List<int> groupResults = new List<int>();
                // The clustering score is ignored on this path; only the returned positions are
                // used.
                CalcRoundTypeGroups(firstIndex, allPatternsIndexes, 2, groupResults);
                foreach (var resindex in groupResults)
                {
                    if (resindex != -1)
                    {
                        groupedPatternIndexes.Add(allPatternsIndexes[resindex]);
                    }
                }
            }

            return;
        }

        if (firstIndex == null)
            return;

        List<int> res = new List<int>();
        // Six or more grouped indexes are split into three groups, and a score at or below
        // Constants.Eps counts as a successful split.
        bool separationSucceeded = CalcRoundTypeGroups(firstIndex, allPatternsIndexes, 3, res) <= Constants.Eps;

        if (!separationSucceeded)
        {
            // The half radius is the grouped count divided by 6, capped at 10. Example: 45 gives
            // 7, 90 gives 10, and 6 gives 1, so it is never zero here and the greedy-seed branch
            // is taken.
            byte halfRadiusFrom0To10Range = (byte)Math.Min((allPatternsSucceededInGroupingThem.Count) / 6, 10);
            // The first attempt appended its positions to res, so they are cleared before the
            // retry.
            res.Clear();
            CalcRoundTypeGroups(firstIndex, allPatternsIndexes, 3, res, halfRadiusFrom0To10Range);
        }

        // On this path the manual cross-camera indexes are not included in the result.
        groupedPatternIndexes = new List<AbstractIndex>();
        foreach (var resindex in res)
        {
            if (resindex != -1)
            {
                groupedPatternIndexes.Add(allPatternsIndexes[resindex]);
            }
        }
    }

    /// <summary>
    /// A first index without a Pattern descriptor selects the colour-cluster comparison; otherwise
    /// descriptors are compared.
    /// </summary>
    private static double CalcRoundTypeGroups(MacroscopIndex firstPatternIndex, List<AbstractIndex> allObjectsIndexes, int groupsCount, List<int> results, byte halfRadius = 0)
    {
        if (firstPatternIndex.Pattern == null)
        {
            return CalcRoundTypeGroupsOld(allObjectsIndexes, groupsCount, results, halfRadius);
        }
        else
        {
            return BuildMatrixFromPatterns(allObjectsIndexes, groupsCount, results, halfRadius);
        }
    }

    private static double CalcRoundTypeGroupsOld(List<AbstractIndex> allObjectsIndexes, int groupsCount, List<int> results, byte halfRadius)
    {
        VideoObjectIndex[] indexes = new VideoObjectIndex[allObjectsIndexes.Count];
        for (int i=0; i<allObjectsIndexes.Count; ++i)
        {
            MacroscopIndex mp = (MacroscopIndex)allObjectsIndexes[i];
            // VideoIndex may be null; such entries get the saturated distance below.
            indexes[i] = mp.VideoIndex;
        }

        double[,] distances = new double[allObjectsIndexes.Count, allObjectsIndexes.Count];
        for (int i = 0; i < allObjectsIndexes.Count; ++i)
        {
            distances[i,i] = 0;
            for (int j = i + 1; j < allObjectsIndexes.Count; ++j)
            {
                if (indexes[i] == null || indexes[j] == null)
                {
                    // Missing indexes and distances at or above Eps are both set to Eps times the
                    // item count, which puts those pairs farther apart than any real distance.
                    // Example: with 10 items they get 10·Eps.
                    distances[j, i] = distances[i, j] = Constants.Eps * allObjectsIndexes.Count;
                    continue;
                }

                double dist = indexes[i].CompareTo(indexes[j]);

                if (dist >= Constants.Eps)
                    distances[j, i] = distances[i, j] = Constants.Eps * allObjectsIndexes.Count;
                else
                    distances[j, i] = distances[i, j] = dist;
            }
        }

        int[] clusterIndexes;
        // A zero halfRadius starts from random medoids; any other value uses greedy seeds with
        // that radius.
        double res = halfRadius == 0 ? KMedoidsClustering.ClusterFromRandomMedoids(allObjectsIndexes.Count, groupsCount, distances, out clusterIndexes, Constants.Eps) :
                                       KMedoidsClustering.ClusterWithGreedySeeds(allObjectsIndexes.Count, groupsCount, distances, out clusterIndexes, halfRadius, Constants.Eps);
        // Positions are appended, so results must be empty beforehand for them to line up with
        // allObjectsIndexes.
        results.AddRange(clusterIndexes);
        return res;
    }

    /// <summary>
    /// Builds the same symmetric, saturated distance matrix as CalcRoundTypeGroupsOld, but from
    /// Pattern descriptors, reusing one FeatureVectors buffer for every comparison.
    /// </summary>
    public static double BuildMatrixFromPatterns(List<AbstractIndex> allObjectsIndexes, int groupsCount, List<int> results, byte halfRadius)
    {
        FeatureVectors buffers = new FeatureVectors();

        ObjectIndex[] indexes = new ObjectIndex[allObjectsIndexes.Count];
        for (int i = 0; i < allObjectsIndexes.Count; ++i)
        {
            MacroscopIndex mp = (MacroscopIndex)allObjectsIndexes[i];
            if (mp.Pattern == null)
                indexes[i] = null;
            else
            {
                indexes[i] = mp.Pattern;
            }
        }

        double[,] distances = new double[allObjectsIndexes.Count, allObjectsIndexes.Count];
        for (int i = 0; i < allObjectsIndexes.Count; ++i)
        {
            distances[i, i] = 0;
            for (int j = i + 1; j < allObjectsIndexes.Count; ++j)
            {
                if (indexes[i] == null || indexes[j] == null)
                {
                    distances[j, i] = distances[i, j] = Constants.Eps * allObjectsIndexes.Count;
                    continue;
                }

                // Descriptors of different kinds get Eps, which the next check turns into the
                // saturated distance.
                double dist = indexes[i].IsSameKind(indexes[j]) ? indexes[i].ComputeDistance(indexes[j], buffers, default(ComparisonOptions)) : Constants.Eps;

                if (dist >= Constants.Eps)
                    distances[j, i] = distances[i, j] = Constants.Eps * allObjectsIndexes.Count;
                else
                    distances[j, i] = distances[i, j] = dist;
            }
        }

        int[] clusterIndexes;
        double res = halfRadius == 0 ? KMedoidsClustering.ClusterFromRandomMedoids(allObjectsIndexes.Count, groupsCount, distances, out clusterIndexes, Constants.Eps) :
                                       KMedoidsClustering.ClusterWithGreedySeeds(allObjectsIndexes.Count, groupsCount, distances, out clusterIndexes, halfRadius, Constants.Eps);
        results.AddRange(clusterIndexes);
        return res;
    }
}

public class ImageRepacker
{
    /// <summary>
    /// Rewrites Data so that rows are packed with no padding between them, which makes Stride equal
    /// to Width·3.
    /// </summary>
    public static void PrepareFrame(Gardalor.ImageData image)
    {
        // A frame that is already packed is left unchanged.
        if (image.Stride == image.Size.Width * 3)
            return;

        byte[] imageBytes = image.Data;

        // The managed bytes are copied to an unmanaged block so that rows can be read by pointer
        // offset; Marshal.SizeOf of a byte is 1, and empty Data throws at imageBytes[0].
        IntPtr old = Marshal.AllocHGlobal(Marshal.SizeOf(imageBytes[0]) * imageBytes.Length);
        Marshal.Copy(imageBytes, 0, old, imageBytes.Length);

        int ImageWidth = image.Size.Width;
        int ImageHeight = image.Size.Height;
        int ImageStride = image.Stride;

        byte[] res = new byte[ImageWidth * ImageHeight * 3];
        for (int i=0; i<ImageHeight; ++i)
        {
            // Row i goes to offset i·Width·3. Example: with Width 100 and Stride 304, each row
            // copies 300 bytes and skips 4 padding bytes.
            Marshal.Copy(old, res, i * ImageWidth * 3, ImageWidth * 3);
            old = old + ImageStride;
        }
        // The pointer is moved back to the address AllocHGlobal returned, because FreeHGlobal must
        // receive that address.
        old = old - ImageStride * ImageHeight;
        Marshal.FreeHGlobal(old);

        // Data is replaced with the packed rows and Stride is updated to match.
        image.Data = res;
        image.Stride = ImageWidth * 3;
    }
}
