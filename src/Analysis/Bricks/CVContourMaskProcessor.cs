/*
 * Supplies native instance creation for the contour mask processor; result wrapping comes from the
 * ContourMaskProcessor base in this document.
 */
using System;

namespace Analysis.Bricks
{
    public sealed class CVContourMaskProcessor : ContourMaskProcessor
    {
        protected override unsafe IntPtr CreateNativeInstance(RawValue* opt)
        {
            IntPtr cptr = new IntPtr();
            NativeBricksMethods.CreateCVContourMaskProcessor(ref cptr, (NativeFloatValue*)(opt));

            return cptr;
        }
    }
}
