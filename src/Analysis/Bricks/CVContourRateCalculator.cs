/*
 * Creates a native contour rate calculator from MatchingBinding options and returns each
 * WeightedDouble result wrapped in SafeContourRateMeasuringOutputData.
 */
using System;

namespace Analysis.Bricks
{
    public sealed class CVContourRateCalculator : Processor<MatchingBinding, VertexEdgeRecord, WeightedDouble>
    {
        protected override unsafe SafeData<WeightedDouble> ConvertResult(IdHolder* resptr)
        {
            var res = (WeightedDouble*)resptr;
            return new SafeContourRateMeasuringOutputData(*res);
        }

        /// <summary>
        /// Type arguments and casts line up: MatchingBinding for options here, WeightedDouble for
        /// results in ConvertResult.
        /// </summary>
        protected override unsafe IntPtr CreateNativeInstance(RawValue* opt)
        {
            IntPtr cptr = new IntPtr();
            NativeBricksMethods.CreateCVContourRateCalculator(ref cptr, (MatchingBinding*)(opt));

            return cptr;
        }
    }
}
