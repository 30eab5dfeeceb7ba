using System;
using System.Collections.Generic;
using Gardalor.Analysis;

/// <summary>
/// What a client is told of a found object: its class, how sure the search is, the names of its parts' clusters
/// (keyed as its part colours' ClusterIndex, -1 for none) and its colours: the dominant ones of the whole object and
/// the ones of its parts.
/// </summary>
[Serializable]
public class IndexDescriptor
{
    public Dictionary<int, string> ClusterNames;

    public bool IsComplete;

    public bool IsPrimary;

    public double Score;

    public PossibleClasses ClassKind;

    public List<ColorEntry> DominantColors;

    public List<ColorEntry> PartColors;

    public double Validity;
}

/// <summary>
/// One colour of a found object: RGB, the cluster's radius and density, its centre relative to the object, the part
/// cluster it belongs to (-1: none) and whether it is in use.
/// </summary>
[Serializable]
public class ColorEntry
{
    public byte R;

    public byte G;

    public byte B;

    public double Radius;

    public double Density;

    public double X;

    public double Y;

    public int ClusterIndex;

    public bool IsActive;
}
