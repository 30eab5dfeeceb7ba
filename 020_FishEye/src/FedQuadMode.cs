/*
 * Dewarps frames through a native engine created by QVInit, taking its parameters from the quad
 * settings, both on each frame and in ApplyDewarpParams. The output is 4:3.
 */
using System.Runtime.InteropServices;
using FishEye;

internal class FedQuadMode : DewarpEngine
{
    public FedQuadMode()
    {
        try
        {
            // QVInit writes the native handle into NativeHandle; an SEHException from it reaches
            // the caller, so no engine object is returned.
            FeCpp.QVInit(ref this.NativeHandle);
        }
        catch (SEHException)
        {
            throw;
        }
    }

    public override DewarpParams DewarpParams(FishEyeVisualisatorSettings visSettings)
    {
        return visSettings.QuadSettings.GetDewarpParams();
    }

    public override float AspectRatio
    {
        get { return 1.3333334f; }
    }

    public override void ApplyDewarpParams(FishEyeVisualisatorSettings visSettings)
    {
        try
        {
            DewarpParams dewarpParams = visSettings.QuadSettings.GetDewarpParams();
            FeCpp.SetDewarpParams(ref this.NativeHandle, ref dewarpParams);
        }
        catch
        {
            throw;
        }
    }
}
