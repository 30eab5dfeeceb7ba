/*
 * Abstract base with NativeFloatValue options; ConvertResult reads each native result as
 * CursorOwner and wraps it in SafeContourMaskProcessorResult, used by CVContourMaskProcessor.
 */
namespace Analysis.Bricks
{
    /// <summary>
    /// 외곽선 마스킹 처리기
    /// </summary>
    public abstract class ContourMaskProcessor : Processor<NativeFloatValue, MaskRecordHeader, CursorOwner>
    {
        protected override unsafe SafeData<CursorOwner> ConvertResult(IdHolder* resptr)
        {
            var res = (CursorOwner*)resptr;
            return new SafeContourMaskProcessorResult(*res);
        }
    }
}
