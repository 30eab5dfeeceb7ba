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
}
