/*
 * Creates a native contour calculator from ApproximationBinding options; each result pointer is
 * reinterpreted as a ChainedNode and wrapped in SafeContourResult.
 */
using System;

namespace Analysis.Bricks
{
    public sealed class CVContourCalculator : Processor<ApproximationBinding, TrackedCursor, ChainedNode>
    {
        protected override unsafe SafeData<ChainedNode> ConvertResult(IdHolder* resptr)
        {
            // The cast is unchecked, so resptr must point at a ChainedNode.
            var res = (ChainedNode*)resptr;
            return new SafeContourResult(*res);
        }

        protected override unsafe IntPtr CreateNativeInstance(RawValue* opt)
        {
            IntPtr cptr = new IntPtr();
            NativeBricksMethods.CreateCVContourCalculator(ref cptr, (ApproximationBinding*)(opt));

            return cptr;
        }
    }
}
