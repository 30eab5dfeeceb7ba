/*
 * Creates a native rotation transform processor and shares FIDRotationTransform options and
 * SafeTransformResult wrapping with CVAffineTransformProcessor, differing in its NativeRangeArgs
 * input and native factory.
 */
using System;

namespace Analysis.Bricks
{
    public sealed class CVRotationTransformProcessor : Processor<FIDRotationTransform, NativeRangeArgs, ContourSegment>
    {
        protected override unsafe SafeData<ContourSegment> ConvertResult(IdHolder* resptr)
        {
            var res = (ContourSegment*)resptr;
            return new SafeTransformResult(*res);
        }

        protected override unsafe IntPtr CreateNativeInstance(RawValue* opt)
        {
            IntPtr cptr = new IntPtr();
            // opt must address a FIDRotationTransform, as the pointer cast is unchecked.
            NativeBricksMethods.CreateCVRotationTransformProcessor(ref cptr, (FIDRotationTransform*)(opt));

            return cptr;
        }
    }
}
