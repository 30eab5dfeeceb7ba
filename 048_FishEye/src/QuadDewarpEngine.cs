/*
 * Quad-view engine: the constructor creates its native instance through QVInit.
 */
#pragma warning disable 1591
using System.Runtime.InteropServices;
using FishEye;

internal class QuadDewarpEngine : DewarpEngine
{
    public QuadDewarpEngine()
    {
        try
        {
            // A failing init rethrows unchanged, so construction fails and the handle is never
            // used.
            DewarpNative.QVInit(ref this.nativeHandle);
        }
        catch (SEHException)
        {
            throw;
        }
    }

    /// <summary>
    /// Per-frame processing and UpdateParams both read the coefficients from QuadSettings.
    /// </summary>
    public override DewarpParams GetParams(FishEyeVisualisatorSettings settings)
    {
        return settings.QuadSettings.GetDewarpParams();
    }

    public override void UpdateParams(FishEyeVisualisatorSettings settings)
    {
        try
        {
            var temp = settings.QuadSettings.GetDewarpParams();
            DewarpNative.SetDewarpParams(ref this.nativeHandle, ref temp);
        }
        catch
        {
            throw;
        }
    }
}
