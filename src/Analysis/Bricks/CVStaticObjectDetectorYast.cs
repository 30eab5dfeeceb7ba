/*
 * Creates the native Yast detector from the options pointer read as RangeMotion and returns its
 * handle, which is zero if the call leaves it unwritten.
 */
using System;

namespace Analysis.Bricks
{
    public sealed class CVStaticObjectDetectorYast : StaticObjectDetectorBase
    {
        unsafe protected override IntPtr CreateNativeInstance(RawValue* opt)
        {
            IntPtr ret = IntPtr.Zero;
            NativeBricksMethods.CreateCVStaticObjectDetectorYast(ref ret, (RangeMotion*)(opt));
            return ret;
        }
    }
}
