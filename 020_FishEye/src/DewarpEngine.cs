/*
 * Base for the dewarp engines. A subclass constructor fills NativeHandle through a native init
 * call, ApplyDewarpParams pushes settings to that handle, ProcessImages runs each frame through
 * it, and ReleaseEngine frees it. The handle is the only state shared with the native side. Each
 * subclass chooses which part of FishEyeVisualisatorSettings supplies the parameters, and sets the
 * output aspect ratio.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using Gardalor;
using FishEye;
using FishEye.Client.DewarpEngines;

abstract class DewarpEngine
{
    /// <summary>
    /// Stays zero until a subclass init call sets it; ReleaseEngine treats zero as nothing to free.
    /// </summary>
    protected IntPtr NativeHandle;

    protected DewarpEngine()
    {
        this.NativeHandle = IntPtr.Zero;
    }

    public abstract DewarpParams DewarpParams(FishEyeVisualisatorSettings visSettings);

    public abstract float AspectRatio { get; }

    public virtual PolarCoordinate GetImageCoordsFromCartesianForWall(float x, float y)
    {
        // Engines that do not override this return Radius 0 and Angle 0.
        return default(PolarCoordinate);
    }

    public static unsafe NativeImage ToNativeImage(byte* data, Size size, int stride)
    {
        return new NativeImage { Data = data, Stride = stride, Height = size.Height, Width = size.Width };
    }

    public virtual void ReleaseEngine()
    {
        if (this.NativeHandle != IntPtr.Zero)
            FeCpp.Dispose(ref this.NativeHandle);
    }

    public virtual unsafe DewarpProcessResult ProcessImages(IReferencedImage inImage, IReferencedImage outImage, FishEyeVisualisatorSettings visSettings)
    {
        try
        {
            DewarpParams dewarpParams = this.DewarpParams(visSettings);
            // The pixel pointers come from these disposables and are used only inside the using
            // blocks, so nothing may keep them after the native call returns.
            using (IUnsafeBytes inputBytes = inImage.TryGetUnsafeBytes())
            using (IUnsafeBytes outputBytes = outImage.TryGetUnsafeBytes())
            {
                byte* inputPixels = (byte*)inputBytes.Ptr.ToPointer();
                byte* outputPixels = (byte*)outputBytes.Ptr.ToPointer();
                NativeImage nativeInput = ToNativeImage(inputPixels, inImage.Size, inImage.Stride);
                NativeImage nativeOutput = ToNativeImage(outputPixels, outImage.Size, outImage.Stride);
                // The parameters go with every call, apart from any set through ApplyDewarpParams,
                // so a frame uses the settings read at the start of this method.
                FeCpp.Process(ref this.NativeHandle, ref nativeInput, ref nativeOutput, ref dewarpParams);
            }
            return DewarpProcessResult.Success;
        }
        catch (SEHException)
        {
            // Only native SEH faults become Fail; any other exception propagates to the caller.
            return DewarpProcessResult.Fail;
        }
    }

    public abstract void ApplyDewarpParams(FishEyeVisualisatorSettings visSettings);
}
