/*
 * Creates the native denoising filter via CreateCVFastNlMeansDenoisingFilter from FIDFilter
 * options and wraps each SegmentId result in SafeFilterResult.
 */
using System;

namespace Analysis.Bricks
{
    public sealed class CVFastNlMeansDenoisingFilter : Processor<FIDFilter, NodeSegmentLink, SegmentId>
    {
        protected override unsafe SafeData<SegmentId> ConvertResult(IdHolder* resptr)
        {
            var res = (SegmentId*)resptr;
            return new SafeFilterResult(*res);
        }

        protected override unsafe IntPtr CreateNativeInstance(RawValue* opt)
        {
            IntPtr cptr = new IntPtr();
            // opt must address a FIDFilter, since the pointer cast performs no type check.
            NativeBricksMethods.CreateCVFastNlMeansDenoisingFilter(ref cptr, (FIDFilter*)(opt));

            return cptr;
        }
    }
}
