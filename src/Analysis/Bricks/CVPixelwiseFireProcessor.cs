/*
 * Creates a native pixelwise fire processor from NativeOptionValue options and wraps each
 * CursorRef result in SafeFireOutputData.
 */
using System;

namespace Analysis.Bricks
{
    public sealed class CVPixelwiseFireProcessor : Processor<NativeOptionValue, NativeOptionsArgs, CursorRef>
    {
        protected override unsafe SafeData<CursorRef> ConvertResult(IdHolder* resptr)
        {
            // Reinterprets the untyped IdHolder pointer as CursorRef, the third type argument;
            // resptr must be non-null before the dereference below.
            var res = (CursorRef*)resptr;
            
            return new SafeFireOutputData(*res);
        }
        protected override unsafe IntPtr CreateNativeInstance(RawValue* opt)
        {
            IntPtr cptr = new IntPtr();
            NativeBricksMethods.CreateCVPixelwiseFireProcessor(ref cptr, (NativeOptionValue*)(opt));

            return cptr;
        }

    }
}
