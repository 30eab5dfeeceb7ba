/*
 * Dewarps frames through a native engine created by WPInit, taking its parameters from the wall
 * PTZ settings on each frame and in ApplyDewarpParams. It also maps wall cartesian points to polar
 * image coordinates through the same handle.
 */
using System.Runtime.InteropServices;
using FishEye;

internal class WallPtzEngine : DewarpEngine
{
    public WallPtzEngine()
    {
        try
        {
            // WPInit writes the native handle into NativeHandle by reference; an SEHException from
            // it reaches the caller, so no engine object is returned.
            FeCpp.WPInit(ref this.NativeHandle);
        }
        catch (SEHException)
        {
            throw;
        }
    }

    public override DewarpParams DewarpParams(FishEyeVisualisatorSettings visSettings)
    {
        return visSettings.WallPtzSettings.GetDewarpParams();
    }

    public override float AspectRatio
    {
        // The output is 4:3.
        get { return 1.3333334f; }
    }

    public override PolarCoordinate GetImageCoordsFromCartesianForWall(float x, float y)
    {
        // This needs the handle from WPInit, so it must be called before ReleaseEngine.
        return FeCpp.ConvertCartesianToPolar(ref this.NativeHandle, x, y);
    }

    public override void ApplyDewarpParams(FishEyeVisualisatorSettings visSettings)
    {
        try
        {
            DewarpParams dewarpParams = visSettings.WallPtzSettings.GetDewarpParams();
            FeCpp.SetDewarpParams(ref this.NativeHandle, ref dewarpParams);
        }
        catch
        {
            throw;
        }
    }
}
