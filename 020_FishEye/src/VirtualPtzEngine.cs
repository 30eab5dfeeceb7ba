/*
 * Dewarps frames through a native engine created by VPInit, taking its parameters from the PTZ
 * settings both per frame and when ApplyDewarpParams pushes them. It also maps wall cartesian
 * points to polar image coordinates through the same handle.
 */
using System.Runtime.InteropServices;
using FishEye;

internal class VirtualPtzEngine : DewarpEngine
{
    public VirtualPtzEngine()
    {
        try
        {
            // VPInit writes the native handle into NativeHandle by reference; an SEHException from
            // it reaches the caller, so no engine object is returned.
            FeCpp.VPInit(ref this.NativeHandle);
        }
        catch (SEHException)
        {
            throw;
        }
    }

    public override DewarpParams DewarpParams(FishEyeVisualisatorSettings visSettings)
    {
        return visSettings.PtzSettings.GetDewarpParams();
    }

    public override float AspectRatio
    {
        // The output is 4:3.
        get { return 1.3333334f; }
    }

    public override PolarCoordinate GetImageCoordsFromCartesianForWall(float x, float y)
    {
        // This needs the handle from VPInit, so it must be called before ReleaseEngine.
        return FeCpp.ConvertCartesianToPolar(ref this.NativeHandle, x, y);
    }

    public override void ApplyDewarpParams(FishEyeVisualisatorSettings visSettings)
    {
        try
        {
            DewarpParams dewarpParams = visSettings.PtzSettings.GetDewarpParams();
            FeCpp.SetDewarpParams(ref this.NativeHandle, ref dewarpParams);
        }
        catch
        {
            throw;
        }
    }
}
