/*
 * Dewarps frames through a native engine created by CPInit, reading its parameters from the PTZ
 * settings both on each frame and when ApplyDewarpParams pushes them. It also maps wall cartesian
 * points to polar image coordinates through the same native handle.
 */
using System.Runtime.InteropServices;
using FishEye;

internal class CircularPanoramaEngine : DewarpEngine
{
    public CircularPanoramaEngine()
    {
        try
        {
            // CPInit writes the new native handle into NativeHandle by reference; an SEHException
            // thrown here propagates, so no engine object is returned.
            FeCpp.CPInit(ref this.NativeHandle);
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

    public override PolarCoordinate GetImageCoordsFromCartesianForWall(float x, float y)
    {
        // This uses the handle filled by CPInit, so it needs a constructed engine that has not yet
        // been released.
        return FeCpp.ConvertCartesianToPolar(ref this.NativeHandle, x, y);
    }
}
