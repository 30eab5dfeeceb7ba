using System;

namespace Analysis.Bricks
{
    public sealed class CVStaticObjectDetectorYast : StaticObjectDetectorBase
    {
        unsafe protected override IntPtr CreateHandle(IntWrapper* opt)
        {
            IntPtr ret = IntPtr.Zero;
            // The native side writes the created detector handle into ret; it stays IntPtr.Zero if
            // nothing is written.
            NativeBricks.CreateCVStaticObjectDetectorYast(ref ret, (MotionSample*)(opt));
            return ret;
        }
    }
}
