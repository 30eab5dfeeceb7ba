namespace PeopleCounting3D.Common
{
    /// <summary>
    /// Explicit values keep the numbers stable in serialized commands.
    /// </summary>
    public enum DepthMapType
    {
        Full = 0,
        TopLayerOnly = 1
    }
}
