/*
 * Turns an object's pattern index into a list of part clusters ordered by part. The IndexClusters
 * overload deserializes the stored index and passes it to the MacroscopIndex overload. That
 * overload filters the pattern's parts and converts each kept one to a PartCluster. It adds each
 * through AddCluster, whose caps bound the list, and finally sorts it.
 */
using System;
using System.Collections.Generic;
using Gardalor.Analysis.NeuroTracking;

public static class ClusterBuilder
{
    public const int MaxClustersPerObject = 6;
    public const int MaxPartsPerGroup = 3;

    public static ObjectClusters BuildObjectClusters(IndexClusters indexClusters)
    {
        // The explicit cast throws InvalidCastException if the deserialized object is some other
        // type.
        return BuildObjectClusters((MacroscopIndex)IndexSerializer.GetInstance().Deserialize(indexClusters.Index), indexClusters.ObjectID);
    }

    public static ObjectClusters BuildObjectClusters(MacroscopIndex index, Guid objectId)
    {
        ObjectClusters result = new ObjectClusters();
        result.ObjectID = objectId;
        result.Clusters = new List<PartCluster>();
        List<ClusterStatistics> statistics = index.Pattern.Parts;
        // A null or empty parts list leaves Clusters as an empty list rather than null.
        if (statistics != null && statistics.Count > 0)
        {
            for (int count = statistics.Count, i = 0; i < count; i++)
            {
                if (IsTrackedPart(statistics[i]))
                {
                    PartCluster cluster = CreatePartCluster(statistics[i]);
                    AddCluster(result.Clusters, cluster);
                }
            }
            // List.Sort is not stable, so clusters sharing a part may change order among
            // themselves.
            result.Clusters.Sort(delegate (PartCluster x, PartCluster y)
            {
                return x.Part.CompareTo(y.Part);
            });
        }
        return result;
    }

    private static PartCluster CreatePartCluster(ClusterStatistics statistics)
    {
        return new PartCluster
        {
            Part = ToPartIndex(statistics.ClusterId),
            Size = statistics.Density,
            X = statistics.NormalizedX,
            Y = statistics.NormalizedY,
            L = statistics.Hue,
            a = statistics.Saturation,
            b = statistics.Brightness
        };
    }

    private static bool IsTrackedPart(ClusterStatistics statistics)
    {
        // Keeps only cluster ids 2 and 3; ids 0, 1 and 4 upward are dropped.
        return statistics.ClusterId > 1 && statistics.ClusterId < 4;
    }

    private static int ToPartIndex(int clusterId)
    {
        // Shifts ids down by one, so the kept ids 2 and 3 become parts 1 and 2.
        return clusterId - 1;
    }

    private static void AddCluster(List<PartCluster> clusters, PartCluster cluster)
    {
        // Once six clusters are held, later ones are ignored, so parts listed earlier in the
        // pattern win.
        if (clusters.Count >= MaxClustersPerObject)
        {
            return;
        }
        List<PartCluster> samePart = clusters.FindAll(delegate (PartCluster c)
        {
            return c.Part == cluster.Part;
        });
        // Only two part values reach here, so three per part allows at most six, the same as the
        // total cap.
        if (samePart != null && samePart.Count >= MaxPartsPerGroup)
        {
            return;
        }
        clusters.Add(cluster);
    }
}
