/*
 * Converts a native result pointer by reading it as a FrameRecord and wrapping that value in a
 * SafeSODResult.
 */
namespace Analysis.Bricks
{
    public abstract class StaticObjectDetectorBase
        : Updatable<
            RangeMotion,
            SegmentSpan,
            FrameRecord>
    {
        unsafe protected override SafeData<FrameRecord> ConvertResult(IdOwner* resptr)
        {
            FrameRecord* sodresptr = (FrameRecord*)resptr;
            return new SafeSODResult(*sodresptr);
        }
    }
}
