/*
 * Decides from grayscale histograms whether the camera view looks covered, and separately tracks
 * how fast frame brightness changes. CreateResult builds histograms of the frame, the background
 * and their absolute difference. It reads the frame and background histograms at the frame's peak
 * bin and packs the figures into CoveredCameraMeasures. IsTampered tests those figures against the
 * class constants, and ToTamperingType turns the verdict into a TamperingType.
 * CreateBrightnessResult and IsBrightnessChanged form a second path that keeps derivative state
 * between calls, so frames must be fed to it in order.
 */
using Gardalor;
using Gardalor.Analysis;
using Gardalor.Common;


namespace Tampering
{
    internal class CoveredCameraDetector: TamperingDetectorBase
    {
        /// <summary>
        /// Count of leading difference-histogram bins handed to AverageOfPrefix; the result is then
        /// compared against MaxDifferenceSpread.
        /// </summary>
        private const int DifferenceBinCount = 6;
        private const float MaxDifferenceSpread = 0.6f;
        /// <summary>
        /// The frame's value at the peak bin must exceed this multiple of the background's value at
        /// the same bin.
        /// </summary>
        private const float GradientFactor = 5.0f;
        private const float MinPeakBrightness = 0.2f;
        /// <summary>
        /// Brightness slope above which IsBrightnessChanged reports a change.
        /// </summary>
        private const float BrightnessSlopeThreshold = 10.0f;

        /// <summary>
        /// Holds either the four figures set by CreateResult or only Brightness set by
        /// CreateBrightnessResult; fields left unset keep their default of zero.
        /// </summary>
        public class CoveredCameraMeasures: DetectionResult
        {
            public float Brightness;
            public float Contrast;
            public float Sharpness;
            public float ForegroundGradient;
            public float BackgroundGradient;
            public float DifferenceSpread;
            public float PeakBrightness;
        }

        private int _frameCount;

        /// <summary>
        /// Slope history carried between CreateBrightnessResult calls; _nextBrightnessState
        /// receives ComputeSlope's output before it replaces this one.
        /// </summary>
        private DerivativeState _brightnessState;
        private DerivativeState _nextBrightnessState;

        /// <summary>
        /// Both states start at zero, so the first slope is computed against a zero history.
        /// </summary>
        public CoveredCameraDetector()
        {
            _brightnessState = new DerivativeState {
                Latest = 0,
                Previous = 0,
                Older = 0,
                Slope = 0,
            };

            _nextBrightnessState = new DerivativeState {
                Latest = 0,
                Previous = 0,
                Older = 0,
                Slope = 0,
            };
        }

        protected override DetectionResult CreateResult(
            byte[] image,
            BackgroundImage backgroundImage)
        {
            var background = GetBackgroundGrayscale(backgroundImage);

            int[] brightnessHistogram = ComputeHistogram(image, "Brightness", 51, PixelCount);
            int[] backgroundHistogram = ComputeHistogram(background, "Background", 51, PixelCount);

            // The frame's peak bin is used for both histograms, so the two gradients compare frame
            // and background at the same position rather than each at its own peak.
            int peakIndex = FindPeakIndex(brightnessHistogram, 0, 51);

            float foregroundGradient = SmoothedValue(brightnessHistogram, peakIndex, 51);
            float backgroundGradient = SmoothedValue(backgroundHistogram, peakIndex, 51);

            int[] differenceHistogram = ComputeHistogram(AbsoluteDifference(image, background),
                "Difference", 51, PixelCount);
            float differenceSpread = AverageOfPrefix(differenceHistogram, DifferenceBinCount, PixelCount);
            float peakBrightness = Ratio(brightnessHistogram[peakIndex], PixelCount);

            return new CoveredCameraMeasures {
                ForegroundGradient = foregroundGradient,
                BackgroundGradient = backgroundGradient,
                DifferenceSpread = differenceSpread,
                PeakBrightness = peakBrightness,
            };
        }

        protected override bool IsTampered(
            DetectionResult result)
        {
            // A null result casts to null and is reported as not tampered.
            bool isTampered = false;
            var measures = (CoveredCameraMeasures) result;

            if (!(measures is null)) {
                float foregroundGradient = measures.ForegroundGradient;
                float backgroundGradient = measures.BackgroundGradient;
                float differenceSpread = measures.DifferenceSpread;
                float peakBrightness = measures.PeakBrightness;

                // All three must hold, e.g. background gradient 2 with foreground 11 (above 10),
                // spread 0.4 (below 0.6) and peak 0.3 (above 0.2) gives true, while foreground 9
                // alone would make it false.
                isTampered = foregroundGradient > GradientFactor * backgroundGradient &&
                                    differenceSpread < MaxDifferenceSpread &&
                                    peakBrightness > MinPeakBrightness;
            }

            return isTampered;
        }

        protected override Tampering.TamperingType ToTamperingType(
            bool isTampered)
        {
            if (!isTampered) {
                return TamperingType.None;
            }

            return TamperingType.CoveredCamera;
        }

        /// <summary>
        /// Returns the slope of the three-bin brightness average rather than the average itself,
        /// and advances the stored state on every call.
        /// </summary>
        protected DetectionResult CreateBrightnessResult(
            byte[] image,
            float[,] measures,
            BackgroundImage backgroundImage)
        {
            int[] brightnessHistogram = ComputeHistogram(image, "Brightness", 51, PixelCount);

            _frameCount++;

            float averageBrightness = AverageOfFirstBins(brightnessHistogram);

            // Latest must be set before ComputeSlope reads the state; the returned state then
            // replaces the stored one so the next frame builds on it.
            _brightnessState.Latest = (float) averageBrightness;
            _nextBrightnessState = ComputeSlope(_brightnessState);


            _brightnessState = _nextBrightnessState;

            return new CoveredCameraMeasures {
                Brightness = _brightnessState.Slope,
            };
        }

        protected bool IsBrightnessChanged(DetectionResult result)
        {
            // Results from CreateResult leave Brightness at zero and so never pass this test.
            return (result as CoveredCameraMeasures).Brightness > BrightnessSlopeThreshold;
        }

        /// <summary>
        /// Needs at least three bins; e.g. 30, 60 and 90 give 60.0, and float division keeps
        /// fractions, so 10, 10 and 11 give about 10.33.
        /// </summary>
        private float AverageOfFirstBins(int[] histogram)
        {
            return (histogram[0] + histogram[1] + histogram[2]) / 3.0f;
        }
    }
}
