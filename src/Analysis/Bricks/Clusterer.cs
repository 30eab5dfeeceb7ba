/*
 * Abstract base for clusterers with FIDClusterer options; ConvertResult reads each native result
 * as ContourLink and wraps it in SafeClustererResult.
 */
namespace Analysis.Bricks
{
    /// <summary>
    /// 클러스터러
    /// </summary>
    public abstract class Clusterer : Processor<FIDClusterer, NodeSegmentOnly, ContourLink>
    {
        protected override unsafe SafeData<ContourLink> ConvertResult(IdHolder* resptr)
        {
            var res = (ContourLink*)resptr;
            return new SafeClustererResult(*res);
        }
    }
}
