/*
 * Picks a few representative motion indexes out of a set of patterns by k-medoids clustering over
 * a matrix of pairwise index distances. SelectMotionIndexes holds back cross-camera patterns,
 * sorting them into manual and automatic lists, and pools the deserialized indexes of the rest,
 * adding the automatic ones too when there are at least three of them or no manual ones. With
 * fewer than six pooled patterns the result is the manual indexes plus up to two medoids;
 * otherwise it is up to three medoids, clustered again with greedy seeds when the first pass
 * scores above the first pooled index's score. ClusterIndexes builds the capped distance matrix
 * and KMedoidsClustering moves the medoids.
 */
using Gardalor.Analysis;
using Gardalor.Archiving.InteractiveSearch;
using InteractiveSearch.Common;
using System;
using System.Collections.Generic;
using System.Linq;

public class MotionIndexSelector : IIndexator
{
    /// <summary>
    /// resultIndexes is replaced by a new list rather than appended to, except when the default
    /// branch returns early. availableIndexes and indexedPatterns grow together, so every cluster
    /// number the clustering returns is a position in availableIndexes.
    /// </summary>
    public void SelectMotionIndexes(List<IndexatorPattern> inputPatterns,
        ref List<MotionObjectIndex> resultIndexes)
    {
        List<MotionObjectIndex> availableIndexes = new List<MotionObjectIndex>();
        // The first pooled index. Its ObjectIndex gates clustering, since a null one yields no
        // clusters, and its score is the fitness bar in the default branch.
        McIndex templateIndex = null;
        List<IndexatorPattern> indexedPatterns = new List<IndexatorPattern>();
        List<IndexatorPattern> unavailableIndexesAutoPatterns = new List<IndexatorPattern>();
        List<IndexatorPattern> unavailableIndexesManualPatterns = new List<IndexatorPattern>();

        foreach (IndexatorPattern pattern in inputPatterns)
        {
            // Cross-camera patterns are only deferred here; whether they join the pool is decided
            // after the loop, once both list counts are known.
            if (pattern.IsStartedCrossCameraPatterns)
            {
                if (pattern.IsDrawnManually)
                {
                    unavailableIndexesManualPatterns.Add(pattern);
                }
                else
                {
                    unavailableIndexesAutoPatterns.Add(pattern);
                }

                continue;
            }

            //Patterns with indexes
            MotionObjectIndex deserializedIndex = pattern.GetDeserializedIndex() as MotionObjectIndex;

            if (deserializedIndex != null)
            {
                availableIndexes.Add(deserializedIndex);
                if (templateIndex == null)
                {
                    templateIndex = (McIndex)deserializedIndex;
                }

                indexedPatterns.Add(pattern);
            }
        }

        // Captures the pool variables, so automatic patterns land after the directly indexed ones
        // and take the template role only if no directly indexed pattern had an index.
        void GroupIndexesFromCollection(IEnumerable<IndexatorPattern> patternCollection)
        {
            foreach (IndexatorPattern autoPattern in patternCollection)
            {
                var deserializedIndex = autoPattern.GetDeserializedIndex() as MotionObjectIndex;
                if (deserializedIndex == null)
                {
                    continue;
                }

                availableIndexes.Add(deserializedIndex);
                if (templateIndex == null)
                {
                    templateIndex = (McIndex)deserializedIndex;
                }

                indexedPatterns.Add(autoPattern);
            }
        }

        var anyManualPatternsExist = unavailableIndexesManualPatterns.Count > 0;
        // Example: two automatic and one manual pattern give false, so the automatic ones are
        // ignored; two automatic and no manual give true; three or more automatic give true
        // whatever the manual count.
        var shouldProcessAutoPatterns = (unavailableIndexesAutoPatterns.Count >= IndexatedPatternsOffsetCount) || !anyManualPatternsExist;

        if (shouldProcessAutoPatterns)
        {
            GroupIndexesFromCollection(unavailableIndexesAutoPatterns);
        }

        // Fewer than six pooled indexes: manual indexes are returned as they are, and the pool
        // only adds medoids.
        if (indexedPatterns.Count < MinIndexatedPatternCount)
        {
            // 1 - Not enough indexed patterns
            resultIndexes = new List<MotionObjectIndex>();

            // Manual patterns whose index does not deserialize to a MotionObjectIndex are dropped
            // without notice.
            foreach (IndexatorPattern manualPattern in unavailableIndexesManualPatterns)
            {
                MotionObjectIndex manualIndex = manualPattern.GetDeserializedIndex() as MotionObjectIndex;
                if (manualIndex != null)
                {
                    resultIndexes.Add(manualIndex);
                }
            }

            // When this holds, the manual indexes are collected afresh, so each appears once.
            if (anyManualPatternsExist && unavailableIndexesAutoPatterns.Count <= IndexatedPatternsOffsetCount)
            {
                resultIndexes.Clear();
                foreach (IndexatorPattern manualPattern in unavailableIndexesManualPatterns)
                {
                    MotionObjectIndex manualIndex = manualPattern.GetDeserializedIndex() as MotionObjectIndex;
                    if (manualIndex != null)
                    {
                        resultIndexes.Add(manualIndex);
                    }
                }
            }

            // When automatic patterns were not pooled, the directly indexed patterns do not reach
            // the result on this branch. A value of -1 marks an empty medoid slot, as when the
            // pool holds a single index.
            if (shouldProcessAutoPatterns && templateIndex != null)
            {
                // Best 2 patterns
                List<int> minClusters = new List<int>();
                CreateClusters(templateIndex, availableIndexes, 2, minClusters);
                foreach (int clusterIndex in minClusters)
                {
                    if (clusterIndex != -1)
                    {
                        resultIndexes.Add(availableIndexes[clusterIndex]);
                    }
                }
            }
        } // 2. Default processing
        else
        {
            if (templateIndex == null)
            {
                return;
            }

            List<int> bestClusters = new List<int>();
            // The returned fitness is the largest distance from any index to its nearest medoid,
            // or bestSum times the pool size when the smallest cluster has fewer than two members;
            // bestSum here is the first pooled index's score, the same value compared next.
            var firstClusterFitness =
                CreateClusters(templateIndex, availableIndexes, 3, bestClusters);
            // Distances at or above a row's score are replaced by score × count, so a fitness
            // above the score means some index is far from every medoid or a cluster is a near
            // singleton. Example: score 0.4, 12 indexes and a one-member cluster give 4.8, which
            // triggers the second pass.
            if (templateIndex.ObjectIndex != null && firstClusterFitness > templateIndex.ObjectIndex.Score)
            {
                // Seed count, which is also the number of smallest clusters dropped: 14 patterns
                // give 2, and 70 give 11, capped to 10.
                byte maxIterations = (byte)Math.Min(indexedPatterns.Count / MinIndexatedPatternCount,
                    IterationsCount);
                CreateClusters(templateIndex, availableIndexes, 3, bestClusters,
                    maxIterations);
            }

            resultIndexes = new List<MotionObjectIndex>();
            foreach (int i in bestClusters)
            {
                if (i != -1)
                {
                    resultIndexes.Add(availableIndexes[i]);
                }
            }
        }
    }

    /// <summary>
    /// templateClusterIndex serves only as a null gate: with no ObjectIndex it returns 0 and leaves
    /// resultIndexGroups untouched, so the default branch then yields an empty result.
    /// </summary>
    private static double CreateClusters(McIndex templateClusterIndex,
        List<MotionObjectIndex> matchedClusterIndexes, int indexesPerCluster, List<int> resultIndexGroups,
        byte errIterations = 0)
    {
        if (templateClusterIndex.ObjectIndex == null)
        {
            return 0;
        }

        return ClusterIndexes(matchedClusterIndexes,
            indexesPerCluster, resultIndexGroups, errIterations);
    }

    /// <summary>
    /// Returns the clustering fitness and appends, without clearing, one entry per medoid slot to
    /// resultClusters; entries are positions in indexesInMotionManager, with -1 for an empty slot.
    /// A nonzero missedIterations selects greedy seeding with that many extra seeds.
    /// </summary>
    public static double ClusterIndexes(
        List<MotionObjectIndex> indexesInMotionManager, int numberOfClusters, List<int> resultClusters,
        byte missedIterations = 0)
    {
        int numberOfObjects = indexesInMotionManager.Count;
        var mcindexes = new IMotionObjectIndex[numberOfObjects];

        for (int i = 0; i < numberOfObjects; i++)
        {
            // Every entry must be an McIndex or the cast throws InvalidCastException; one with a
            // null ObjectIndex stays null in mcindexes and is treated as far from everything.
            var mcIndex = (McIndex)indexesInMotionManager[i];
            mcindexes[i] = mcIndex.ObjectIndex == null ? null : mcIndex.ObjectIndex;
        }

        double[,] distanceMatr = new double[numberOfObjects, numberOfObjects];

        for (int i = 0; i < numberOfObjects; i++)
        {
            // A null object index at i takes the first readable index's score.
            var sensitivity = mcindexes[i]?.Score ?? mcindexes.FirstOrDefault(x => x != null)?.Score ?? 0;
            distanceMatr[i, i] = 0;
            for (int j = i + 1; j < numberOfObjects; j++)
            {
                if (mcindexes[i] == null || mcindexes[j] == null)
                {
                    // A pair with a missing index gets the cap, sensitivity × count, the same
                    // value as any too-distant pair.
                    distanceMatr[j, i] = distanceMatr[i, j] = sensitivity * numberOfObjects;
                    continue;
                }

                mcindexes[i].Compare(mcindexes[j], out var distance);
                // Distances at or above row i's score become score × count, so outliers dominate
                // the sums. Example: 5 indexes and score 0.4 keep a distance of 0.3 as 0.3 and
                // turn 0.5 into 2.0. Both halves take the value from the lower-numbered row, which
                // keeps the matrix symmetric.
                distanceMatr[j, i] = distanceMatr[i, j] = distance >= sensitivity ? sensitivity * numberOfObjects : distance;
            }
        }

        int[] assignedClusters;
        // Taken from the first element, not the first non-null one: a null first ObjectIndex or an
        // empty list gives 0.
        double maxSensitivity =
            mcindexes.FirstOrDefault()?.Score ?? 0;

        // Both paths create a new Random per call, so repeated runs on the same input can pick
        // different medoids.
        double functionResult = missedIterations == 0
            ? KMedoidsClustering.ClusterFromRandomMedoids(numberOfObjects, numberOfClusters, distanceMatr,
                out assignedClusters, maxSensitivity)
            : KMedoidsClustering.ClusterWithGreedySeeds(numberOfObjects, numberOfClusters, distanceMatr,
                out assignedClusters, missedIterations, maxSensitivity);

        resultClusters.AddRange(assignedClusters);
        return functionResult;
    }

    /// <summary>
    /// Pool size below which the manual-first branch runs, and divisor for the greedy seed count.
    /// </summary>
    private const int MinIndexatedPatternCount = 6;
    /// <summary>
    /// Upper bound on greedy seeds, and so on the number of dropped clusters.
    /// </summary>
    private const int IterationsCount = 10;
    /// <summary>
    /// Automatic cross-camera patterns needed to pool them when manual ones exist.
    /// </summary>
    private const int IndexatedPatternsOffsetCount = 3;
}

/// <summary>
/// Cluster results are arrays of medoid positions in the distance matrix, with -1 for a slot that
/// lost its medoid.
/// </summary>
internal static class KMedoidsClustering
{
    /// <summary>
    /// Refines bestClusterMapping in place for up to maxIterations rounds: assign every index to
    /// its nearest medoid, then move each medoid to the member with the least summed distance
    /// within its cluster, stopping when no medoid moves. It then drops the iteratinonsMissed
    /// smallest clusters and returns a fitness value.
    /// </summary>
    private static double FindMedoids(int numberOfIndexes, int numberOfClusters,
        double[,] distanceMatrix, ref int[] bestClusterMapping, int maxIterations, byte iteratinonsMissed,
        double bestSum)
    {
        List<int>[] allclusters = new List<int>[numberOfClusters];
        for (int i = 0; i < numberOfClusters; i++)
        {
            allclusters[i] = new List<int>();
        }

        double maxitdist = 0;

        int mclustersindex = 0, minclustersize = numberOfIndexes;

        for (int iteration = 0; iteration < maxIterations; iteration++)
        {
            maxitdist = 0;
            // calculate index dist, assign objects to cluster
            bool clusterswapped = false;

            for (int i = 0; i < numberOfIndexes; i++)
            {
                int minindex = 0;

                // Cluster 0's medoid seeds the minimum and ties keep the lower cluster, so an
                // index equally close to two medoids joins the lower-numbered one.
                double mindist = distanceMatrix[i, bestClusterMapping[0]];
                for (int m = 1; m < numberOfClusters; m++)
                {
                    int clusterIndex = bestClusterMapping[m];

                    if (clusterIndex == -1)
                    {
                        continue;
                    }

                    if (distanceMatrix[i, clusterIndex] < mindist)
                    {
                        mindist = distanceMatrix[i, clusterIndex];
                        minindex = m;
                    }
                }

                allclusters[minindex].Add(i);
                if (mindist > maxitdist)
                {
                    maxitdist = mindist;
                }
            }

            // The smallest cluster is taken from this round's assignment; the drop loop starts
            // from it.
            minclustersize = numberOfIndexes;
            mclustersindex = 0;

            for (int k = 0; k < numberOfClusters; k++)
            {
                if (allclusters[k].Count < minclustersize)
                {
                    minclustersize = allclusters[k].Count;
                    mclustersindex = k;
                }

                // Starts at n·n·bestSum + 1, so any member whose summed distance is below that can
                // become the medoid; an empty cluster keeps -1 and its slot is emptied below.
                double minsum = bestSum * numberOfIndexes * numberOfIndexes + 1;
                int minElement = -1;
                for (int j = 0; j < allclusters[k].Count; j++)
                {

                    double sum = 0;
                    for (int l = 0; l < allclusters[k].Count; l++)
                    {
                        sum += distanceMatrix[allclusters[k][j], allclusters[k][l]];
                    }

                    // Ties keep the earlier member.
                    if (sum >= minsum)
                    {
                        continue;
                    }

                    minElement = allclusters[k][j];
                    minsum = sum;
                }

                // and recalculate best intex (based on the min sum of dist from objects in cluster)
                if (minElement != bestClusterMapping[k])
                {
                    bestClusterMapping[k] = minElement;
                    clusterswapped = true;
                }

            }
            // Cluster lists are cleared only after a round in which a medoid moved, so on
            // convergence they still hold the final assignment that the drop loop reads.
            if (!clusterswapped)
            {
                break;
            }

            for (int i = 0; i < numberOfClusters; i++)
            {
                allclusters[i].Clear();
            }
        }

        // Drops the smallest cluster each round by setting its medoid to -1. Entries of -1
        // are skipped.
        for (byte addMisses = 0; addMisses < iteratinonsMissed; addMisses++)
        {
            if (mclustersindex == -1)
            {
                break;
            }

            bestClusterMapping[mclustersindex] = -1;
            minclustersize = numberOfIndexes;
            mclustersindex = -1;

            // Each pass finds the next-smallest remaining cluster; minclustersize ends as that
            // cluster's size, or as the index count when no remaining cluster is smaller.
            for (int i = 0; i < numberOfClusters; i++)
            {
                if (bestClusterMapping[i] < 0)
                {
                    continue;
                }

                if (allclusters[i].Count >= minclustersize)
                {
                    continue;
                }

                minclustersize = allclusters[i].Count;
                mclustersindex = i;
            }
        }

        // Example: bestSum 0.4 with 12 indexes returns 4.8 when a cluster of one remains;
        // otherwise the result is the largest nearest-medoid distance from the last assignment
        // round, measured before any drops.
        if (minclustersize < 2)
        {
            return bestSum * numberOfIndexes;
        }

        return maxitdist;
    }

    // Default clustering function.
    // Assigns each index to nearest cluster,
    // ajusts the locations of centroids and all indexes in clusters
    public static double ClusterFromRandomMedoids(int numberOfIndexes, int numberOfClusters,
        double[,] distanceMatrix, out int[] clusters, double muxSensitivity)
    {
        // With no more indexes than clusters, each index is its own medoid and empty slots hold
        // -1.
        if (numberOfIndexes <= numberOfClusters)
        {
            clusters = new int[numberOfClusters];
            for (int i = 0; i < numberOfIndexes; i++)
            {
                clusters[i] = i;
            }

            for (int i = numberOfIndexes; i < numberOfClusters; i++)
            {
                clusters[i] = -1;
            }

            return 0;
        }

        //Создаем дополнительный список доступных индексов и случайно распределяем их по испускам кластеров
        Random random = new Random();
        List<int> indexesList = new List<int>(numberOfIndexes);

        for (int i = 0; i < numberOfIndexes; i++)
        {
            indexesList.Add(i);
        }

        clusters = new int[numberOfClusters];
        for (int i = 0; i < numberOfClusters; i++)
        {
            // Drawing without replacement keeps the starting medoids distinct.
            int randomIndex = random.Next(indexesList.Count);
            clusters[i] = indexesList[randomIndex];
            indexesList.RemoveAt(randomIndex);
        }

        // Up to 100 rounds and no dropped clusters; muxSensitivity becomes bestSum for the fitness
        // fallback.
        return FindMedoids(numberOfIndexes, numberOfClusters, distanceMatrix,
            ref clusters,
            100, 0, muxSensitivity);
    }

    // Seeds the clustering with the most distant indexes first, then drops the smallest clusters
    public static double ClusterWithGreedySeeds(int numberOfIndexes, int numberOfClusters,
        double[,] distanceMatrix, out int[] clusters, byte seedCount, double muxSensitivity)
    {
        // Too few indexes to seed and cluster: the first min(count, clusters) indexes become the
        // medoids and the fitness is 0.
        if (numberOfIndexes <= numberOfClusters + seedCount)
        {
            clusters = new int[numberOfClusters];
            for (int i = 0; i < Math.Min(numberOfIndexes, numberOfClusters); i++)
            {
                clusters[i] = i;
            }

            for (int i = numberOfIndexes; i < numberOfClusters; i++)
            {
                clusters[i] = 0;
            }

            return 0;
        }

        int[] candidates = new int[numberOfClusters + seedCount];
        Random random = new Random();
        List<int> indexesList = new List<int>(numberOfIndexes);

        for (int i = 0; i < numberOfIndexes; i++)
        {
            indexesList.Add(i);
        }

        // Each seed is the remaining index with the largest row sum in the distance matrix, the
        // sum running over all indexes including earlier seeds; ties keep the lower index.
        for (int seed = 0; seed < seedCount; seed++)
        {
            int farthestIndex = 0;
            double maxSum = 0;
            for (int i = 0; i < numberOfIndexes; i++)
            {
                if (!indexesList.Contains(i))
                {
                    continue;
                }

                double sum = 0;
                for (int j = 0; j < numberOfIndexes; j++)
                {
                    sum += distanceMatrix[i, j];
                }

                if (sum > maxSum)
                {
                    maxSum = sum;
                    farthestIndex = i;
                }
            }

            candidates[seed] = farthestIndex;
            indexesList.Remove(farthestIndex);
        }

        // The remaining numberOfClusters slots are filled with distinct random indexes not already
        // seeded.
        for (int i = seedCount; i < numberOfClusters + seedCount; i++)
        {
            int randomIndex = random.Next(indexesList.Count);
            candidates[i] = indexesList[randomIndex];
            indexesList.RemoveAt(randomIndex);
        }

        // Clustering starts with clusters + seeds medoids and then drops the seedCount smallest
        // clusters. Example: 14 indexes, 3 clusters and 2 seeds start 5 medoids, the 2 smallest
        // clusters go, and at most 3 medoids are returned.
        double result = FindMedoids(numberOfIndexes, numberOfClusters + seedCount, distanceMatrix,
            ref candidates, 100, seedCount, muxSensitivity);

        List<int> selectedClusters = new List<int>();
        for (int i = 0; i < candidates.Length; i++)
        {
            // Drops the -1 medoids, so the result can be shorter than the cluster
            // count.
            if (candidates[i] >= 0)
            {
                selectedClusters.Add(candidates[i]);
            }
        }

        clusters = selectedClusters.ToArray();
        return result;
    }
}
