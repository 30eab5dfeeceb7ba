/*
 * Shared pipeline for tampering detectors working on three-byte-per-pixel frames. Detect converts
 * the frame to grayscale, which also sets ImageWidth, ImageHeight and PixelCount, measures the
 * fraction of true entries in the background's IsBackground mask, then calls the subclass's
 * CreateResult, IsTampered and ToTamperingType in that order. A frame counts as tampered only when
 * the subclass agrees and more than half the mask is true. Static helpers build histograms, locate
 * peaks and medians, and write debug text files.
 */
using Gardalor;
using Gardalor.Analysis;
using System;
using System.Drawing;
using System.IO;
using System.Drawing.Imaging;


public abstract class TamperingDetectorBase
{

    #region Constants
    protected const float BrightnessRatioThreshold = .5f;
    protected const int SearchWindow = 20;
    protected const int HistogramBins = 0x33;
    protected const float CoverageThreshold = .5f;

    #endregion Constants
    protected abstract DetectionResult CreateResult(byte[] grayscale, BackgroundImage background);
    protected abstract bool IsTampered(DetectionResult result);
    protected abstract Tampering.TamperingType ToTamperingType(bool tampered);

    /// <summary>
    /// Holds the three latest samples of a tracked value plus the slope ComputeSlope derived from
    /// them.
    /// </summary>
    protected struct DerivativeState
    {
        public float Latest;
        public float Previous;
        public float Older;
        public float Slope;
    }


    private int imageWidth;
    protected int ImageWidth
    {
        get { return imageWidth; }
        private set { imageWidth = value; }
    }

    private int imageHeight;
    protected int ImageHeight
    {
        get { return imageHeight; }
        private set { imageHeight = value; }
    }

    private int pixelCount;
    protected int PixelCount
    {
        get { return pixelCount; }
        private set { pixelCount = value; }
    }

    public const string DebugOutputFolder = @"D:\Tampering\Comp results\PluginDebug\";
    /// <summary>
    /// Suffix for file names written by SaveMatrix and SaveVector, advanced after each file so
    /// their outputs don't overwrite one another.
    /// </summary>
    protected Int32 debugFileIndex;
    protected bool[] ForegroundMask;

    protected TamperingDetectorBase()
    {
        debugFileIndex = 0;
    }

    public Tampering.TamperingType Detect(ImageData image, BackgroundImage background, bool[] foregroundMask)
    {
        // Must run before CreateResult, which relies on PixelCount; subclasses that call
        // GetBackgroundGrayscale convert again and overwrite the dimensions with the background's,
        // so both images are assumed to be the same size.
        byte[] grayscale = ToGrayscale(image);
        bool[] backgroundMask = GetBackgroundMask(background);

        ForegroundMask = foregroundMask;

        // An empty mask gives 0/0, which is NaN, and NaN never exceeds CoverageThreshold, so such
        // a frame is never reported as tampered.
        float backgroundRatio = ComputeForegroundRatio(backgroundMask);

        DetectionResult result = CreateResult(grayscale, background);

        bool tampered = IsTampered(result) && backgroundRatio > CoverageThreshold;

        return ToTamperingType(tampered);
    }

    protected DerivativeState ComputeSlope(DerivativeState state)
    {
        DerivativeState next = new DerivativeState() { Slope = 0 };

        if (state.Older > 0)
        {
            // Second-order backward difference of the three samples, divided by twice the oldest
            // to make it relative: Older 10, Previous 20, Latest 30 gives (90 - 80 + 10) / 20 = 1.
            // When Older is zero or negative the slope stays 0.
            next.Slope = (3 * state.Latest - 4 * state.Previous + state.Older) / (state.Older * 2);
        }

        // Latest is left 0 in the returned state, so the caller must set it before the next call.
        next.Older = state.Previous;
        next.Previous = state.Latest;

        return next;

    }

    protected byte[] ToGrayscale(ImageData image)
    {
        ImageWidth = image.Size.Width;
        ImageHeight = image.Size.Height;
        PixelCount = ImageWidth * ImageHeight;
        byte[] data = image.Data;
        byte[] grayscale = new byte[PixelCount];

        // Reads three bytes per pixel with no row padding and passes them to Luma.FromRgb last
        // byte first, so the buffer must hold at least 3 * PixelCount bytes.
        for (int i = 0; i < PixelCount; i++)
        {
            int offset = i * 3;
            grayscale[i] = (byte)Luma.FromRgb(
                data[offset + 2],
                data[offset + 1],
                data[offset],
                0);
        }

        return grayscale;
    }

    protected bool[] GetBackgroundMask(BackgroundImage background)
    {
        return background.IsBackground;
    }

    protected byte[] GetBackgroundGrayscale(BackgroundImage background)
    {
        return ToGrayscale(background.Background);
    }

    public static float ComputeForegroundRatio(bool[] mask)
    {
        int count = 0;

        for (int i = 0; i < mask.Length; i++)
        {
            if(mask[i])
            {
                count++;
            }
        }

        return ((float)count) / ((float)mask.Length);
    }

    protected void SaveMatrix(float[,] matrix, string name)
    {
        // StreamWriter throws if the debug folder does not exist.
        StreamWriter writer = new StreamWriter(DebugOutputFolder + name + Convert.ToString(debugFileIndex) + @".txt");
        debugFileIndex++;

        for(int i = 0; i < ImageHeight; i++)
        {
            for(int j = 0; j < ImageWidth; j++)
            {
                // The matrix is indexed row first, but each line lists column, row, value.
                writer.WriteLine(Convert.ToString(j) + "; " + Convert.ToString(i) + "; " + Convert.ToString(matrix[i, j]));
            }
        }

        writer.Close();
    }

    protected void SaveVector(float[] values, string name, int width, int height)
    {
        StreamWriter writer = new StreamWriter(DebugOutputFolder + name + Convert.ToString(debugFileIndex) + @".txt");
        debugFileIndex++;

        Int32 index = 0;

        for (int j = 0; j < height; j++)
        {
            for (int i = 0; i < width; i++)
            {
                writer.WriteLine(Convert.ToString(i) + "; " + Convert.ToString(j) + "; " + Convert.ToString(values[index]));
                index++;
            }
        }

        writer.Close();
    }

    protected static void SaveHistogram(int[] histogram, string name, int fileIndex, int binCount)
    {
        // Unlike the other writers, the index comes from the caller and is not advanced here, so
        // repeated calls with the same name and index overwrite the same file.
        StreamWriter writer = new StreamWriter(DebugOutputFolder + name + Convert.ToString(fileIndex) + @".txt");

        for (int i = 0; i < binCount; ++i)
        {
            writer.WriteLine(Convert.ToString(i) + "; " + Convert.ToString(histogram[i]));
        }

        writer.Close();

    }

    protected static int[] ComputeHistogram(byte[] values, string name, int binCount, int count)
    {
        int[] histogram = new int[binCount];

        for (int i = 0; i < binCount; i++)
        {
            histogram[i] = 0;
        }

        for (int j = 0; j < count; j++)
        {
            // Maps 0..255 linearly onto bins 0..binCount-1 with integer division rounding down:
            // with 51 bins, 128 goes to 25 and only 255 reaches 50. count must not exceed
            // values.Length.
            int bin = (values[j] * (binCount - 1)) / 255;
            histogram[bin]++;
        }

        return histogram;
    }

    protected static int FindPeakIndex(int[] histogram, int start, int end)
    {
        int peak = start;

        // end is exclusive, and ties keep the earlier bin because only a strictly larger count
        // moves the peak; start itself is returned when no later bin is larger.
        for (int i = start; i < end; i++)
        {
            if (histogram[i] > histogram[peak])
            {
                peak = i;
            }
        }

        return peak;
    }

    protected static int FindMedianBin(int[] histogram, int binCount, int width, int height)
    {
        int bin = 0;

        // Adds each bin and advances before the test, so the result is one past the bin where the
        // running sum first reaches half of width*height: counts 3, 3, 4 with 10 pixels return 2.
        // Returns binCount if half is never reached.
        for (int sum = 0, half = (width * height) / 2; (sum < half) && (bin < binCount); sum += histogram[bin], bin++)
        {
            ;
        }

        return bin;
    }

    protected float Ratio(int numerator, int denominator)
    {
        // A zero denominator gives NaN or infinity rather than an exception, as float division
        // does.
        return (float)numerator / (float)denominator;
    }

    protected byte[] AbsoluteDifference(byte[] first, byte[] second)
    {
        byte[] difference = new byte[first.Length];

        for (int i = 0; i < first.Length; i++)
        {
            // The result length follows first, so second must be at least as long; the absolute
            // difference of two bytes stays within 0..255, so the cast keeps it exact.
            difference[i] = (byte)Math.Abs(first[i] - second[i]);
        }

        return difference;
    }

    protected float SmoothedValue(int[] histogram, int index, int length)
    {
        // Returns the sum, not the average, of the bin and its neighbours; at either edge only two
        // bins are added.
        float sum = histogram[index];

        if (index > 0)
        {
            sum += histogram[index - 1];
        }

        if (index < (length - 1))
        {
            sum += histogram[index + 1];
        }

        return sum;
    }

    protected float AverageOfPrefix(int[] histogram, int length, int divisor)
    {
        float sum = 0;

        for (int i = 0; i < length; i++)
        {
            sum += histogram[i];
        }

        // The divisor is independent of length, so the caller picks what the prefix sum is
        // averaged over.
        return sum / divisor;
    }

    public abstract class DetectionResult { }

}
