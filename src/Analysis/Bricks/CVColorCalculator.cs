/*
 * Creates a native color comparator from ComparisonBinding options and wraps each native result,
 * read as NativeDoubleValue, in SafeColorComparingOutputData.
 */
using System;

namespace Analysis.Bricks
{
    public sealed class CVColorCalculator : Processor<ComparisonBinding, TrackingState, NativeDoubleValue>
    {
        protected override unsafe SafeData<NativeDoubleValue> ConvertResult(IdHolder* resptr)
        {
            var res = (NativeDoubleValue*)resptr;
            return new SafeColorComparingOutputData(*res);
        }

        protected override unsafe IntPtr CreateNativeInstance(RawValue* opt)
        {
            // Starts as IntPtr.Zero and stays zero unless the native factory writes a handle
            // through ref.
            IntPtr cptr = new IntPtr();
            NativeBricksMethods.CreateCVColorComparator(ref cptr, (ComparisonBinding*)(opt));

            return cptr;
        }
    }
}
