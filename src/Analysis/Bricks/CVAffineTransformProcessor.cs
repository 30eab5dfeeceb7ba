/*
 * Builds a native affine transform processor from FIDRotationTransform options and returns its
 * results as ContourSegment values wrapped in SafeTransformResult.
 */
using System;

namespace Analysis.Bricks
{
    public sealed class CVAffineTransformProcessor : Processor<FIDRotationTransform, NativePointArgs, ContourSegment>
    {
        protected override unsafe SafeData<ContourSegment> ConvertResult(IdHolder* resptr)
        {
            var res = (ContourSegment*)resptr;
            return new SafeTransformResult(*res);
        }

        protected override unsafe IntPtr CreateNativeInstance(RawValue* opt)
        {
            IntPtr cptr = new IntPtr();
            // The pointer cast is unchecked, so opt must really address a FIDRotationTransform.
            NativeBricksMethods.CreateCVAffineTransformProcessor(ref cptr, (FIDRotationTransform*)(opt));

            return cptr;
        }
    }
}
