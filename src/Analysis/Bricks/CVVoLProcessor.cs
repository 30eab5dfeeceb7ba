/*
 * Creates the native Laplacian variance processor from NativeOptionValue options and wraps each
 * WeightedId result in SafeVoLOutputData.
 */
using System;

namespace Analysis.Bricks
{
    public sealed class CVVoLProcessor : Processor<NativeOptionValue, NodeSegment, WeightedId>
    {
        protected override unsafe SafeData<WeightedId> ConvertResult(IdHolder* resptr)
        {
            var res = (WeightedId*)resptr;
           
            return new SafeVoLOutputData(*res);
        }

        protected override unsafe IntPtr CreateNativeInstance(RawValue* opt)
        {
            IntPtr cptr = new IntPtr();
            // Same options and result types as CVFaceVoLProcessor; only this factory and the
            // NodeSegment input differ.
            NativeBricksMethods.CreateCVLaplacianVarianceProcessor(ref cptr, (NativeOptionValue*)(opt));

            return cptr;
        }
    }
}
