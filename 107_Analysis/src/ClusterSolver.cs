using System;
using System.Collections.Generic;

/// <summary>
/// Splits objects into groups around representative members (k-medoids) over a matrix of pairwise distances, as
/// the indexator's other version does (088 IndexatorImpl's KMedoidsClustering). Distances at or above
/// Constants.Eps count as no match (the callers put Eps times the count there). The result is the largest
/// distance of an object to its group's representative, or Eps times the count when the smallest group has fewer
/// than two members; clusterIndexes receives the representatives, -1 for a dropped group.
/// </summary>
public static class ClusterSolver
{
    /// <summary>Starts from distinct random representatives.</summary>
    public static double RoundTypeClustering(int count, int groupsCount, double[,] distances, out int[] clusterIndexes, int maxIterations)
    {
        // No more objects than groups: each object stands for itself, the empty groups point at object 0.
        if (count <= groupsCount)
        {
            clusterIndexes = new int[groupsCount];
            for (int i = 0; i < count; i++)
                clusterIndexes[i] = i;
            return 0;
        }

        Random random = new Random();
        List<int> free = new List<int>(count);
        for (int i = 0; i < count; i++)
            free.Add(i);

        clusterIndexes = new int[groupsCount];
        for (int i = 0; i < groupsCount; i++)
        {
            int pick = random.Next(free.Count);
            clusterIndexes[i] = free[pick];
            free.RemoveAt(pick);
        }

        return FindMedoids(count, groupsCount, distances, clusterIndexes, maxIterations, 0);
    }

    /// <summary>
    /// Seeds halfRadius extra groups with the objects farthest from all others, so outliers gather there, and drops
    /// the smallest groups again afterwards; the representatives left are returned (fewer than groupsCount when
    /// groups were dropped).
    /// </summary>
    public static double RoundTypeClustering(int count, int groupsCount, double[,] distances, out int[] clusterIndexes, byte halfRadius, int maxIterations)
    {
        if (count <= groupsCount + halfRadius)
        {
            clusterIndexes = new int[groupsCount];
            for (int i = 0; i < Math.Min(count, groupsCount); i++)
                clusterIndexes[i] = i;
            return 0;
        }

        int[] candidates = new int[groupsCount + halfRadius];
        List<int> free = new List<int>(count);
        for (int i = 0; i < count; i++)
            free.Add(i);

        for (int seed = 0; seed < halfRadius; seed++)
        {
            int farthest = free[0];
            double maxSum = -1;
            foreach (int i in free)
            {
                double sum = 0;
                for (int j = 0; j < count; j++)
                    sum += distances[i, j];
                if (sum > maxSum)
                {
                    maxSum = sum;
                    farthest = i;
                }
            }
            candidates[seed] = farthest;
            free.Remove(farthest);
        }

        Random random = new Random();
        for (int i = halfRadius; i < candidates.Length; i++)
        {
            int pick = random.Next(free.Count);
            candidates[i] = free[pick];
            free.RemoveAt(pick);
        }

        double result = FindMedoids(count, candidates.Length, distances, candidates, maxIterations, halfRadius);

        List<int> kept = new List<int>();
        foreach (int c in candidates)
        {
            if (c >= 0)
                kept.Add(c);
        }
        clusterIndexes = kept.ToArray();
        return result;
    }

    /// <summary>
    /// Assigns every object to its nearest representative and moves each representative to the member with the
    /// smallest sum of distances, until nothing moves or maxIterations; then drops the smallest group dropCount
    /// times.
    /// </summary>
    private static double FindMedoids(int count, int groupsCount, double[,] distances, int[] medoids, int maxIterations, int dropCount)
    {
        List<int>[] groups = new List<int>[groupsCount];
        for (int k = 0; k < groupsCount; k++)
            groups[k] = new List<int>();

        double maxDistance = 0;
        for (int iteration = 0; iteration < maxIterations; iteration++)
        {
            for (int k = 0; k < groupsCount; k++)
                groups[k].Clear();

            maxDistance = 0;
            for (int i = 0; i < count; i++)
            {
                int nearest = -1;
                double nearestDistance = 0;
                for (int k = 0; k < groupsCount; k++)
                {
                    if (medoids[k] < 0)
                        continue;
                    double d = distances[i, medoids[k]];
                    if (nearest < 0 || d < nearestDistance)
                    {
                        nearest = k;
                        nearestDistance = d;
                    }
                }
                groups[nearest].Add(i);
                if (nearestDistance > maxDistance)
                    maxDistance = nearestDistance;
            }

            bool moved = false;
            for (int k = 0; k < groupsCount; k++)
            {
                int best = -1;
                double bestSum = double.MaxValue;
                foreach (int candidate in groups[k])
                {
                    double sum = 0;
                    foreach (int member in groups[k])
                        sum += distances[candidate, member];
                    if (sum < bestSum)
                    {
                        bestSum = sum;
                        best = candidate;
                    }
                }
                if (best != medoids[k])
                {
                    medoids[k] = best;
                    moved = true;
                }
            }
            if (!moved)
                break;
        }

        for (int drop = 0; drop < dropCount; drop++)
        {
            int smallest = SmallestGroup(groups, medoids);
            if (smallest < 0)
                break;
            medoids[smallest] = -1;
        }

        int last = SmallestGroup(groups, medoids);
        if (last < 0 || groups[last].Count < 2)
            return Constants.Eps * count;
        return maxDistance;
    }

    private static int SmallestGroup(List<int>[] groups, int[] medoids)
    {
        int smallest = -1;
        for (int k = 0; k < groups.Length; k++)
        {
            if (medoids[k] < 0)
                continue;
            if (smallest < 0 || groups[k].Count < groups[smallest].Count)
                smallest = k;
        }
        return smallest;
    }
}
