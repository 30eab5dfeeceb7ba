using System;

namespace Analysis.Bricks
{
    /// <summary>
    /// OpenCV에서 Haar 특징 기반 캐스케이드 분류기(Cascade Classifier)를 사용하여 객체를 인식하는 클래스
    /// </summary>
    public sealed class CascadeClassifier : ClassificationProcessor
    {
        protected override unsafe IntPtr CreateNativeInstance(RawValue* opt)
        {
            IntPtr cptr = new IntPtr();
            // The options pointer is read as the first type argument of ClassificationProcessor.
            NativeBricksMethods.CreateCVCascadeClassifier(ref cptr, (TimedRegion*)(opt));

            return cptr;
        }
    }
}
