namespace PeopleCounting3D.Common
{
    /// <summary>
    /// Explicit values keep the numbers stable in serialized commands.
    /// </summary>
    public enum DepthMapType
    {
        Full = 0,
        TopLayerOnly = 1,
        // the visualiser's debug menu names the full map and the map cut to its top layer so
        NormalMap = Full,
        CutMap = TopLayerOnly
    }
}
