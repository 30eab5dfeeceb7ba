/*
 * Flags a sudden lighting switch by comparing the current frame with the stored background pixel
 * by pixel. CreateResult builds a 51-bin histogram of absolute grayscale differences and records
 * the fullest bin from bin 2 upward. IsTampered fires when that bin holds more than 60% of all
 * pixels, and ToTamperingType maps the verdict to SwitchLight.
 */
using Gardalor.Analysis;

internal class DifferenceDetector : TamperingDetectorBase
{
    private const int BlockWidth = 10;
    private const int BlockHeight = 10;
    private const int PercentScale = 100;
    private const float PeakRatioThreshold = .6f;
    private const int DifferenceBins = 51;

    #region class DifferenceResult
    public class DifferenceResult : DetectionResult
    {
        public float PeakRatio;
        public int PeakBin;
        public int PeakCount;
    }
    #endregion

    protected override DetectionResult CreateResult(byte[] grayscale, BackgroundImage background)
    {
        byte[] backgroundGray = GetBackgroundGrayscale(background);
        // With 51 bins a difference d lands in bin d*50/255, so bins 0 and 1 hold differences 0 to
        // 10, which the peak search below skips.
        int[] histogram = ComputeHistogram(AbsoluteDifference(grayscale, backgroundGray), "Difference", DifferenceBins, PixelCount);
        int peakBin = FindPeakIndex(histogram, 2, DifferenceBins);
        int peakCount = histogram[peakBin];
        float peakRatio = Ratio(peakCount, PixelCount);
        return new DifferenceResult() 
        {
            PeakRatio = peakRatio,
            PeakBin = peakBin,
            PeakCount = peakCount,
        };
    }

    protected override bool IsTampered(DetectionResult result)
    {
        bool tampered = false;
        DifferenceResult difference = (DifferenceResult)result;
        if (difference != null)
        {
            float peakRatio = difference.PeakRatio;
            int peakBin = difference.PeakBin;
            int peakCount = difference.PeakCount;
            // Example: a 640x480 frame needs more than 184320 pixels in the peak bin.
            if(peakRatio > PeakRatioThreshold)
            {
                tampered = true;

            }
        }

        return tampered;
    }
    protected override Tampering.TamperingType ToTamperingType(bool tampered)
    {
        if (!tampered)
        {
            return Tampering.TamperingType.None;
        }
        return Tampering.TamperingType.SwitchLight;
    }
}
