/*
 * Abstract base with ElementOnly options whose ConvertResult reinterprets each native result
 * pointer as IdCount and wraps it in SafeContourIntersectionProcessorResult.
 */
namespace Analysis.Bricks
{
    /// <summary>
    /// 외곽선 교집합 처리기
    /// </summary>
    public abstract class ContourIntersectionProcessor : Processor<ElementOnly, EdgeVertices, IdCount>
    {
        protected override unsafe SafeData<IdCount> ConvertResult(IdHolder* resptr)
        {
            var res = (IdCount*)resptr;
            return new SafeContourIntersectionProcessorResult(*res);
        }
    }
}
