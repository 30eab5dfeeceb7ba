/*
 * Panorama engine: the constructor creates its native instance through DPInit.
 */
#pragma warning disable 1591
using System.Runtime.InteropServices;
using FishEye;

internal class PanoramaDewarpEngine : DewarpEngine
{
    public PanoramaDewarpEngine()
    {
        try
        {
            // A failing init rethrows unchanged, so construction fails and the handle is never
            // used.
            DewarpNative.DPInit(ref this.nativeHandle);
        }
        catch (SEHException)
        {
            throw;
        }
    }

    /// <summary>
    /// Per-frame processing and UpdateParams both read the coefficients from PanoramaSettings.
    /// </summary>
    public override DewarpParams GetParams(FishEyeVisualisatorSettings settings)
    {
        return settings.PanoramaSettings.GetDewarpParams();
    }

    public override void UpdateParams(FishEyeVisualisatorSettings settings)
    {
        try
        {
            var temp = settings.PanoramaSettings.GetDewarpParams();
            DewarpNative.SetDewarpParams(ref this.nativeHandle, ref temp);
        }
        catch
        {
            throw;
        }
    }
}
