namespace MideDor.DevCon.VeldeDor.Discovery
{
    /// <summary>
    /// 006 NoviCamPlugin.cs gives its Pro-series ONVIF verificator VeldedorPriority.LTVClone, the Veldedor plug-ins give
    /// theirs Genuine. The discovery order of the Veldedor cameras and their clones. The verificators sort by the value,
    /// lowest first, so the genuine cameras come before the clones.
    /// </summary>
    public enum VeldedorPriority
    {
        Genuine = 0,
        LTVClone = 1,
    }
}
