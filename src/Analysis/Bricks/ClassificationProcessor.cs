/*
 * Abstract base for classifiers built on TimedRegion options; ConvertResult reads results as
 * NativeContourArgs and wraps them in SafeClassificationResult for subclasses such as
 * CascadeClassifier.
 */
namespace Analysis.Bricks
{
    /// <summary>
    /// 추론 실행기
    /// </summary>
    public abstract class ClassificationProcessor : Processor<TimedRegion, ElementFlagged, NativeContourArgs>
    {
        protected override unsafe SafeData<NativeContourArgs> ConvertResult(IdHolder* resptr)
        {
            var res = (NativeContourArgs*)resptr;
            return new SafeClassificationResult(*res);
        }
    }
}
