/*
 * Dewarps frames through a native engine created by WWPInit, taking its parameters from the wall
 * panorama settings on each frame and in ApplyDewarpParams. It has the one wide aspect ratio among
 * these engines.
 */
using System;
using System.Runtime.InteropServices;
using FishEye;

internal class FedWallPanoramaMode : DewarpEngine
{
    public FedWallPanoramaMode()
    {
        try
        {
            // WWPInit writes the native handle into NativeHandle; an SEHException from it reaches
            // the caller.
            FeCpp.WWPInit(ref this.NativeHandle);
        }
        catch (SEHException)
        {
            throw;
        }
    }

    public override DewarpParams DewarpParams(FishEyeVisualisatorSettings visSettings)
    {
        return visSettings.WallPanoramaSettings.GetDewarpParams();
    }

    public override float AspectRatio
    {
        // 2π divided by 2.4 gives about 2.618, much wider than the 1.333 of the other engines.
        get { return ((float)(2 * Math.PI)) / 2.4f; }
    }

    public override void ApplyDewarpParams(FishEyeVisualisatorSettings visSettings)
    {
        try
        {
            DewarpParams dewarpParams = visSettings.WallPanoramaSettings.GetDewarpParams();
            FeCpp.SetDewarpParams(ref NativeHandle, ref dewarpParams);
        }
        catch
        {
            throw;
        }
    }
}
