/*
 * Creates a native optical flow line processor from ElementOwner options and wraps each
 * FloatCursor result in SafeOFLineResult.
 */
using System;

namespace Analysis.Bricks
{
    public sealed class CVOpticalFlowLineProcessor : Processor<ElementOwner, NodeRanking, FloatCursor>
    {
        protected override unsafe SafeData<FloatCursor> ConvertResult(IdHolder* resptr)
        {
            var res = (FloatCursor*)resptr;
            return new SafeOFLineResult(*res);
        }

        protected override unsafe IntPtr CreateNativeInstance(RawValue* opt)
        {
            IntPtr cptr = new IntPtr();
            // The cast to ElementOwner matches the first type argument of Processor, as the cast
            // in ConvertResult matches the third.
            NativeBricksMethods.CreateCVOpticalFlowLineProcessor(ref cptr, (ElementOwner*)(opt));

            return cptr;
        }

    }
}
