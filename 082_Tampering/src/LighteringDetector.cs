/*
 * Detects a frame flooded with bright light by comparing its brightest histogram region with the
 * background's. CreateResult builds 51-bin grayscale histograms of frame and background and finds
 * each peak within bins 40 to 50. IsTampered requires the frame peak to exceed five times the
 * background peak and to hold over 30% of pixels. A separate trend path, CreateTrendResult, keeps
 * bright-peak counts from recent calls in brightnessState and derives a relative slope through
 * ComputeSlope, which HasRisingTrend then reads.
 */
using Gardalor.Analysis;

public class LighteringDetector : TamperingDetectorBase
{
    private const float PeakGrowthFactor = 5;
    private const float PeakRatioThreshold = .3f;
    private const float TrendFactor = 2.5f;
    private const float TrendRatio = .5f;
    private const float SlopeThreshold = 5;

    /// <summary>
    /// Carries the last two bright-peak counts between CreateTrendResult calls, so the slope only
    /// becomes nonzero once the count from two calls back is positive.
    /// </summary>
    private DerivativeState brightnessState;
    private DerivativeState nextState;

    #region class LighteringResult
    public class LighteringResult : DetectionResult
    {
        public TrendLine Trend;
        public int PeakCount;
        public int BackgroundPeakCount;
        public float PeakRatio;
    }
    #endregion

    #region struct TrendLine
    public struct TrendLine
    {
        public float Baseline;
        public float Slope;
    }
    #endregion

    protected override DetectionResult CreateResult(byte[] grayscale, BackgroundImage background)
    {
        byte[] backgroundGray = GetBackgroundGrayscale(background);
        int[] histogram = ComputeHistogram(grayscale, "Brightness", 51, PixelCount);
        int[] backgroundHistogram = ComputeHistogram(backgroundGray, "Background", 0x33, PixelCount);
        // Bins 40 to 50 cover grayscale values 204 to 255, since 204*50/255 is exactly 40.
        int peakBin = FindPeakIndex(histogram, 40, 51);
        int backgroundPeakBin = FindPeakIndex(backgroundHistogram, 40, 51);
        int peakCount = histogram[peakBin];
        int backgroundPeakCount = backgroundHistogram[backgroundPeakBin];
        float peakRatio = Ratio(peakCount, PixelCount);
        return new LighteringResult()
        {
            PeakCount = peakCount,
            BackgroundPeakCount = backgroundPeakCount,
            PeakRatio = peakRatio,
        };
    }

    protected override bool IsTampered(DetectionResult result)
    {
        bool tampered = false;
        LighteringResult lightering = (LighteringResult)result;
        if (lightering != null)
        {
            int peakCount = lightering.PeakCount;
            int backgroundPeakCount = lightering.BackgroundPeakCount;
            float peakRatio = lightering.PeakRatio;
            // Example: a background peak of 10000 pixels needs a frame peak above 50000 that is
            // also over 30% of the frame.
            tampered = peakCount > PeakGrowthFactor * backgroundPeakCount && peakRatio > PeakRatioThreshold;
        }
        return tampered;
    }

    protected override Tampering.TamperingType ToTamperingType(bool tampered)
    {
        if (!tampered)
        {
            return Tampering.TamperingType.None;
        }
        return Tampering.TamperingType.Lightering;
    }

    protected bool HasRisingTrend(DetectionResult result)
    {
        LighteringResult lightering = result as LighteringResult;
        return lightering.Trend.Slope > PeakGrowthFactor;
    }

    protected DetectionResult CreateTrendResult(byte[] grayscale, float[] values, BackgroundImage background)
    {
        int[] histogram = ComputeHistogram(grayscale, "Brightness", 51, PixelCount);

        int peakCount = histogram[FindPeakIndex(histogram, 40, 51)];


        // The new count must go into Latest before ComputeSlope shifts Latest to Previous and
        // Previous to Older, so after the shift Older, used as the baseline, holds the count from
        // the previous call.
        brightnessState.Latest = peakCount;
        nextState = ComputeSlope(brightnessState);

        brightnessState = nextState;

        TrendLine trend = new TrendLine
        {
            Slope = brightnessState.Slope,
            Baseline = brightnessState.Older,
        };

        LighteringResult lightering = new LighteringResult
        {
            Trend = trend,
        };

        return lightering;
    }
}
