/*
 * Wraps a native Mosse tracker built from PresetBinding options; unlike the Processor subclasses
 * it derives from Updatable, and its ConvertResult takes an IdOwner pointer, read as
 * FlaggedSegment.
 */
using System;

namespace Analysis.Bricks
{

    public sealed class MosseTracker : Updatable<PresetBinding, RegionSegmentMarker, FlaggedSegment>
    {
        protected override unsafe SafeData<FlaggedSegment> ConvertResult(IdOwner* resptr)
        {
            var res = (FlaggedSegment*)resptr;
            return new SafeMosseTrackerResult(*res);
        }

        protected override unsafe IntPtr CreateNativeInstance(RawValue* opt)
        {
            IntPtr cptr = new IntPtr();
            NativeBricksMethods.CreateCVMosseTracker(ref cptr, (PresetBinding*)(opt));

            return cptr;
        }

    }
}
