/*
 * Wraps one native dewarping instance behind an abstract base class. Each subclass fills
 * nativeHandle in its constructor and chooses which settings block supplies the parameters.
 * Process takes the byte buffers of the source and target frames, describes each as a DewarpImage
 * and hands both to the native Process call together with the parameters. ReleaseHandle passes the
 * handle to the native Dispose only when it is non-zero.
 */
#pragma warning disable 1591
using System;
using System.Runtime.InteropServices;
using FishEye;
using FishEye.DewarpEngines;

abstract class DewarpEngine
{
    /// <summary>
    /// Opaque handle that starts at zero, is set by a subclass's native init call and is passed by
    /// reference to every later native call.
    /// </summary>
    protected IntPtr nativeHandle;
    public abstract void UpdateParams(FishEyeVisualisatorSettings settings);
    public abstract DewarpParams GetParams(FishEyeVisualisatorSettings settings);

    protected DewarpEngine()
    {
        this.nativeHandle = IntPtr.Zero;
    }

    public virtual unsafe DewarpProcessResult Process(Gardalor.IReferencedImage sourceFrame, Gardalor.IReferencedImage targetFrame, FishEyeVisualisatorSettings settings)
    {
        try
        {
            // Parameters are read from the settings on every frame and sent with the images, not
            // only through UpdateParams.
            DewarpParams dewarpParams = GetParams(settings);
            // Both buffers are disposed when this block ends, right after the native call, so the
            // raw pointers made below are only used inside it.
            using (var sourceBytes = sourceFrame.TryGetUnsafeBytes())
            using (var targetBytes = targetFrame.TryGetUnsafeBytes())
            {
                var source = (byte*)sourceBytes.Ptr.ToPointer();
                var target = (byte*)targetBytes.Ptr.ToPointer();

                DewarpImage sourceImage = ToNativeImage(source, sourceFrame.Size, sourceFrame.Stride);
                DewarpImage targetImage = ToNativeImage(target, targetFrame.Size, targetFrame.Stride);

                DewarpNative.Process(ref nativeHandle, ref sourceImage, ref targetImage, ref dewarpParams);
            }

            return DewarpProcessResult.Success;
        }
        catch (SEHException)
        {
            return DewarpProcessResult.Fail;
        }
    }

    public static unsafe DewarpImage ToNativeImage(byte* pixels, System.Drawing.Size size, int stride)
    {
        return new DewarpImage
        {
            Pixels = pixels,
            Stride = stride,
            Height = size.Height,
            Width = size.Width,
        };
    }

    public virtual void ReleaseHandle()
    {
        if (nativeHandle != IntPtr.Zero)
        {
            DewarpNative.Dispose(ref nativeHandle);
        }
    }
}
