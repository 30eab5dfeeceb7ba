/*
 * Shared base whose ConvertResult reads each native result as NativeImageArgs and wraps it in
 * SafeImageOperationResult for subclasses.
 */
namespace Analysis.Bricks
{
    public abstract class BinaryProcessor : Processor<ElementFlag, NodeSegmentPair, NativeImageArgs>
    {
        protected override unsafe SafeData<NativeImageArgs> ConvertResult(IdHolder* resptr)
        {
            var res = (NativeImageArgs*)resptr;
            return new SafeImageOperationResult(*res);
        }
    }
}
