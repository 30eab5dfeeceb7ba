/*
 * Creates the native face Laplacian variance processor and returns each WeightedId result in
 * SafeVoLOutputData, the same wrapper CVVoLProcessor uses.
 */
using System;

namespace Analysis.Bricks
{
    public sealed class CVFaceVoLProcessor : Processor<NativeOptionValue, LabelledSegment, WeightedId>
    {
        protected override unsafe SafeData<WeightedId> ConvertResult(IdHolder* resptr)
        {
            var res = (WeightedId*)resptr;           
            return new SafeVoLOutputData(*res);
        }

        protected override unsafe IntPtr CreateNativeInstance(RawValue* opt)
        {
            IntPtr cptr = new IntPtr();
            // Differs from CVVoLProcessor only in this factory and the LabelledSegment input type.
            NativeBricksMethods.CreateCVFaceLaplacianVarianceProcessor(ref cptr, (NativeOptionValue*)(opt));

            return cptr;
        }
    }
}
