namespace Analysis.Bricks
{
    public abstract class StaticObjectDetectorBase
        : Updatable<
            MotionSample,
            SegmentRecord,
            PointerSlot>
    {
        unsafe protected override SafeData<PointerSlot> ConvertResult(IdWrapper* resptr)
        {
            PointerSlot* sodresptr = (PointerSlot*)resptr;
            // The result is copied out by value from native memory before it is wrapped.
            return new SafeSODResult(*sodresptr);
        }
    }
}
