using System;

namespace Analysis.Bricks
{
    public sealed class CVStaticObjectDetectorYang : StaticObjectDetectorBase
    {
        unsafe protected override IntPtr CreateHandle(IntWrapper* opt)
        {
            IntPtr ret = IntPtr.Zero;
            // The native side writes the created detector handle into ret; it stays IntPtr.Zero if
            // nothing is written.
            NativeBricks.CreateCVStaticObjectDetectorYang(ref ret, (MotionSample*)(opt));
            return ret;
        }
    }
}
