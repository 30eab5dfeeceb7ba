/*
 * Supplies only native instance creation for a background model, passing opt to the native factory
 * as ShapePoint options.
 */
using System;

namespace Analysis.Bricks
{
    public sealed class CVBackgroundModel : Background
    {
        protected override unsafe IntPtr CreateNativeInstance(RawValue* opt)
        {
            IntPtr cptr = new IntPtr();
            NativeBricksMethods.CreateCVBackgroundModel(ref cptr, (ShapePoint*)(opt));

            return cptr;
        }
    }
}
