/*
 * Turns a found MacroscopIndex into an IndexDescriptor. Part statistics from its pattern become a
 * map from cluster key to part name, where the key is the cluster id plus an offset returned as
 * maxColor: 0 for people and 10 for cars. Color clusters are copied into DominantColors with no
 * part link, and pattern parts go into PartColors, whose ClusterIndex uses the same key so each
 * part color can be looked up in ClusterNames.
 */
using System;
using System.Collections.Generic;
using Gardalor.Analysis;
using Gardalor.Analysis.ObjectIndexing;

public class ObjectIndexConverter : IObjectIndexFactory
{
    public ObjectIndexConverter()
    {
    }

    /// <summary>
    /// Keys equal ClusterId because the offset is 0. A repeated id keeps its first entry, and ids
    /// that match no listed part are left out.
    /// </summary>
    public static Dictionary<int, string> BuildHumanClusters(List<ClusterStatistics> clusters, out int maxColor)
    {
        var colorsInClusters = new Dictionary<int, string>();
        maxColor = 0;
        foreach (var cluster in clusters)
        {
            if (!colorsInClusters.ContainsKey(cluster.ClusterId + maxColor))
            {
                // The id is narrowed to its low byte before matching, while the key keeps the full
                // id.
                switch ((Gardalor.Analysis.ObjectIndexing.HumanIndex.HumanParts)(Byte)cluster.ClusterId)
                {
                    case Gardalor.Analysis.ObjectIndexing.HumanIndex.HumanParts.Unknown:
                        colorsInClusters.Add(cluster.ClusterId + maxColor, "UnknownCluster");
                        break;
                    case Gardalor.Analysis.ObjectIndexing.HumanIndex.HumanParts.Head:
                        colorsInClusters.Add(cluster.ClusterId + maxColor, "HeadCluster");
                        break;
                    case Gardalor.Analysis.ObjectIndexing.HumanIndex.HumanParts.Torso:
                        colorsInClusters.Add(cluster.ClusterId + maxColor, "TorsoCluster");
                        break;
                    case Gardalor.Analysis.ObjectIndexing.HumanIndex.HumanParts.Legs:
                        colorsInClusters.Add(cluster.ClusterId + maxColor, "LegsCluster");
                        break;
                }
            }
        }
        return colorsInClusters;
    }

    public static Dictionary<int, string> BuildCarClusters(List<ClusterStatistics> clusters, out int maxColor)
    {
        var colorsInClusters = new Dictionary<int, string>();
        // With offset 10, a car part with ClusterId 2 gets key 12, and CreateDescriptor later
        // gives that part ClusterIndex 12 as well.
        maxColor = 10;
        foreach (var cluster in clusters)
        {
            if (!colorsInClusters.ContainsKey(cluster.ClusterId + maxColor))
            {
                switch ((Gardalor.Analysis.ObjectIndexing.CarIndex.CarParts)(Byte)cluster.ClusterId)
                {
                    case Gardalor.Analysis.ObjectIndexing.CarIndex.CarParts.Unknown:
                        colorsInClusters.Add(cluster.ClusterId + maxColor, "UnknownCluster");
                        break;
                    case Gardalor.Analysis.ObjectIndexing.CarIndex.CarParts.Body:
                        colorsInClusters.Add(cluster.ClusterId + maxColor, "CarBodyCluster");
                        break;
                }
            }
        }
        return colorsInClusters;
    }

    public IndexDescriptor CreateDescriptor(AbstractIndex foundObject, double validity)
    {
        // Throws InvalidCastException unless foundObject is a MacroscopIndex.
        MacroscopIndex macroscopIndex = (MacroscopIndex)foundObject;
        // These defaults stay when Pattern is null: no part names, a NaN score, the Unknown class,
        // not complete and not primary.
        IndexDescriptor localEraserDescription = new IndexDescriptor
        {
            ClusterNames = new Dictionary<Int32, String>(),
            IsComplete = false,
            IsPrimary = false,
            Score = Double.NaN,
            ClassKind = Gardalor.Analysis.PossibleClasses.Unknown
        };

        Int32 maxColors = 0;
        if (macroscopIndex.Pattern != null)
        {
            if (macroscopIndex.Pattern.Parts != null)
            {
                // Patterns other than HumanIndex and CarIndex get no part names and leave
                // maxColors at 0.
                if (macroscopIndex.Pattern is HumanIndex)
                    localEraserDescription.ClusterNames = BuildHumanClusters(macroscopIndex.Pattern.Parts, out maxColors);
                else
                    if (macroscopIndex.Pattern is CarIndex)
                    localEraserDescription.ClusterNames = BuildCarClusters(macroscopIndex.Pattern.Parts, out maxColors);
            }

            localEraserDescription.ClassKind = macroscopIndex.Pattern.ClassKind;
            localEraserDescription.IsComplete = macroscopIndex.Pattern.IsComplete;
            localEraserDescription.IsPrimary = macroscopIndex.IsPrimary;
            localEraserDescription.Score = macroscopIndex.Pattern.Score;
        }
        // The -1 key gives an empty name to entries with ClusterIndex -1, such as every dominant
        // color.
        localEraserDescription.ClusterNames.Add(-1, "");
        localEraserDescription.DominantColors = new List<ColorEntry>();
        localEraserDescription.PartColors = new List<ColorEntry>();
        localEraserDescription.Validity = validity;

        // Clusters is read without a null check, so it must be set even when Pattern is null.
        foreach (Gardalor.Analysis.ColorCluster dCol in macroscopIndex.Clusters)
        {
            ColorEntry localColorCluster = new ColorEntry();
            // Channel values are cast to Byte, so values outside 0 to 255 do not keep their value.
            localColorCluster.R = (Byte)dCol.sr;
            localColorCluster.G = (Byte)dCol.sg;
            localColorCluster.B = (Byte)dCol.sb;
            localColorCluster.Radius = dCol.srad;
            localColorCluster.Density = dCol.sn;
            localColorCluster.X = dCol.sx;
            localColorCluster.Y = dCol.sy;
            localColorCluster.ClusterIndex = -1;
            localColorCluster.IsActive = dCol.active;

            localEraserDescription.DominantColors.Add(localColorCluster);
        }

        if (macroscopIndex.Pattern != null && macroscopIndex.Pattern.Parts != null)
        {
            foreach (ClusterStatistics anomaly in macroscopIndex.Pattern.Parts)
            {
                ColorEntry ano = new ColorEntry();
                ano.R = (Byte)anomaly.MeanRed;
                ano.G = (Byte)anomaly.MeanGreen;
                ano.B = (Byte)anomaly.MeanBlue;
                // Part colors carry no radius.
                ano.Radius = (Double)0;
                ano.Density = anomaly.Density;
                ano.X = anomaly.NormalizedX;
                ano.Y = anomaly.NormalizedY;
                ano.IsActive = anomaly.IsActive;
                if (macroscopIndex.Pattern != null && macroscopIndex.Pattern.Parts != null)
                {
                    // Cluster id 0 gets no part link; any other id gets the id plus the offset, so
                    // human part 3 gets 3 and car part 1 gets 11.
                    if (anomaly.ClusterId == 0)
                        ano.ClusterIndex = -1;
                    else
                        ano.ClusterIndex = anomaly.ClusterId + maxColors;
                }
                else
                {
                    ano.ClusterIndex = -1;
                }
                localEraserDescription.PartColors.Add(ano);
            }
        }

        return localEraserDescription;
    }
}
