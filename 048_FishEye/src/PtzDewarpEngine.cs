/*
 * Virtual PTZ engine: the constructor creates its native instance through VPInit.
 */
#pragma warning disable 1591
using System.Runtime.InteropServices;
using FishEye;

internal class PtzDewarpEngine : DewarpEngine
{
    public PtzDewarpEngine()
    {
        try
        {
            // A failing init rethrows unchanged, so construction fails and the handle is never
            // used.
            DewarpNative.VPInit(ref this.nativeHandle);
        }
        catch (SEHException)
        {
            throw;
        }
    }

    /// <summary>
    /// Per-frame processing and UpdateParams both read the coefficients from PtzSettings.
    /// </summary>
    public override DewarpParams GetParams(FishEyeVisualisatorSettings settings)
    {
        return settings.PtzSettings.GetDewarpParams();
    }

    public override void UpdateParams(FishEyeVisualisatorSettings settings)
    {
        try
        {
            var temp = settings.PtzSettings.GetDewarpParams();
            DewarpNative.SetDewarpParams(ref this.nativeHandle, ref temp);
        }
        catch
        {
            throw;
        }
    }
}
