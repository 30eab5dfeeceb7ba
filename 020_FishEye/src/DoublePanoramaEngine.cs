/*
 * Dewarps frames through a native engine created by DPInit, taking its parameters from the
 * panorama settings, both on each frame and when ApplyDewarpParams pushes them. The output is 4:3.
 */
using System.Runtime.InteropServices;
using FishEye;

internal class DoublePanoramaEngine : DewarpEngine
{
    public DoublePanoramaEngine()
    {
        try
        {
            // DPInit writes the native handle into NativeHandle by reference; an SEHException from
            // it reaches the caller, so the engine is never built.
            FeCpp.DPInit(ref this.NativeHandle);
        }
        catch (SEHException)
        {
            throw;
        }
    }

    public override DewarpParams DewarpParams(FishEyeVisualisatorSettings visSettings)
    {
        return visSettings.PanoramaSettings.GetDewarpParams();
    }

    public override float AspectRatio
    {
        get { return 1.3333334f; }
    }

    public override void ApplyDewarpParams(FishEyeVisualisatorSettings visSettings)
    {
        try
        {
            DewarpParams dewarpParams = visSettings.PanoramaSettings.GetDewarpParams();
            FeCpp.SetDewarpParams(ref NativeHandle, ref dewarpParams);
        }
        catch
        {
            throw;
        }
    }
}
