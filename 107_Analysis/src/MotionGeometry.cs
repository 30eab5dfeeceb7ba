using Gardalor.Analysis;

/// <summary>
/// What the indexers ask of a motion map as a whole.
/// </summary>
public static class MotionGeometry
{
    /// <summary>
    /// A map is segmented once a detector, the tracker or a plug-in has split it into objects (its Source is set);
    /// a map of plain motion is not. The indexes made from a segmented map are primary.
    /// </summary>
    public static bool IsSegmented(MotionMap map)
    {
        return map.Source != MotionMapSource.NONE;
    }

    /// <summary>The indexator splits a map of plain motion into its objects: from now on the map counts as segmented.</summary>
    public static void Segment(MotionMap map)
    {
        map.Source = MotionMapSource.Plugin;
    }
}
