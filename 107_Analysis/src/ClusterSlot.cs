using Gardalor;

// ReSharper disable once CheckNamespace
public struct ClusterSlot
{
    /// <summary>
    /// Links a cluster position to a class id and its feature.
    /// </summary>
    public int Index;
    public int ClassId;
    public ObjectFeature Feature;
}
