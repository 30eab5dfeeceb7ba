/*
 * Creates a native cosine similarity processor from NativeOptionValue options and returns each
 * NativeDoubleResult wrapped in SafeCosineOutputData.
 */
using System;

namespace Analysis.Bricks
{
    public sealed class CVCosineSimilarity : Processor<NativeOptionValue, EdgeLink, NativeDoubleResult>
    {
        protected override unsafe SafeData<NativeDoubleResult> ConvertResult(IdHolder* resptr)
        {
            // resptr must be non-null and address a NativeDoubleResult, as the cast and
            // dereference are unchecked.
            var res = (NativeDoubleResult*)resptr;
            return new SafeCosineOutputData(*res);
        }

        protected override unsafe IntPtr CreateNativeInstance(RawValue* opt)
        {
            IntPtr cptr = new IntPtr();
            NativeBricksMethods.CreateCVCosineSimilarity(ref cptr, (NativeOptionValue*)(opt));

            return cptr;
        }

    }
}
