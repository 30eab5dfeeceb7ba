/*
 * Computes stride-2, three-tap filter responses and turns them into an edge-weight map.
 * LinearFiltering filters rows of Source or columns of AltSource with the WaveletFilters kernels,
 * keeping every second position. ExponentialWeightMap takes three such responses from a
 * WaveletTransform of the frame, adds their absolute values per cell and writes a saturating score
 * over a 2x2 pixel block.
 */
using System;
using System.Windows;

public abstract class LinearFiltering
{
    protected int Width;
    protected int Height;
    protected DoubleMatrix Source;
    protected DoubleMatrix AltSource;

    public DoubleMatrix GetHorizontalDetail()
    {
        DoubleMatrix edges = new DoubleMatrix(Width, Height);
        for (int i = 0; i < Height; i++)
        {
            for (int j = 0; j < Width; j++)
            {
                // Output column j reads input columns 2j, 2j+1 and 2j+2 of row i, so Source rows
                // need at least 2*Width+1 entries. With Width 4, the last tap reads column 8.
                int k = (i * Source.Width + 2 * j);
                int l = (i * Width + j);

                double r = Source.Data[k];
                double g = Source.Data[k + 1];
                double b = Source.Data[k + 2];

                edges.Data[l] = r * WaveletFilters.DetailKernel[0] + g * WaveletFilters.DetailKernel[1] + b * WaveletFilters.DetailKernel[2];
            }
        }
        return edges;
    }

    public DoubleMatrix GetHorizontalApproximation()
    {
        DoubleMatrix edges = new DoubleMatrix(Width, Height);
        for (int i = 0; i < Height; i++)
        {
            for (int j = 0; j < Width; j++)
            {
                int k = (i * Source.Width + 2 * j);
                int l = (i * Width + j);

                double r = Source.Data[k];
                double g = Source.Data[k + 1];
                double b = Source.Data[k + 2];

                edges.Data[l] = r * WaveletFilters.SmoothingKernel[0] + g * WaveletFilters.SmoothingKernel[1] + b * WaveletFilters.SmoothingKernel[2];
            }
        }
        return edges;
    }

    public DoubleMatrix GetVerticalApproximation()
    {
        DoubleMatrix edges = new DoubleMatrix(Width, Height);
        for (int i = 0; i < Width; i++)
        {
            for (int j = 0; j < Height; j++)
            {
                // The same taps run vertically here. AltSource is indexed with Width as its row
                // length, and output row j reads input rows 2j, 2j+1 and 2j+2, so AltSource needs
                // 2*Height+1 rows.
                int k = (2 * j * Width + i);
                int l = (j * Width + i);

                double r = AltSource.Data[k];
                double g = AltSource.Data[k + Width];
                double b = AltSource.Data[k + 2 * Width];

                edges.Data[l] = r * WaveletFilters.SmoothingKernel[0] + g * WaveletFilters.SmoothingKernel[1] + b * WaveletFilters.SmoothingKernel[2];
            }
        }
        return edges;
    }
}

public static class WaveletFilters
{
    public static double[] SmoothDownsample(double[] HKernel)
    {
        return GetKernel(HKernel, SmoothingKernel);
    }

    public static double[] DetailDownsample(double[] HKernel)
    {
        return GetKernel(HKernel, DetailKernel);
    }

    private static double[] GetKernel(double[] HKernel, double[] SecondKernel)
    {
        // Output i folds HKernel entries 2i to 2i+2 with SecondKernel, giving (Length-1)/2 values.
        // A 7-tap kernel yields 3 values and reads up to index 6, and a kernel shorter than 3
        // yields an empty array.
        int w = (HKernel.Length - 1) / 2;
        double[] laplacian = new double[w];

        for (int i = 0; i < w; i++)
        {
            laplacian[i] = HKernel[2 * i] * SecondKernel[0] + HKernel[2 * i + 1] * SecondKernel[1] + HKernel[2 * i + 2] * SecondKernel[2];
        }

        return laplacian;
    }


    /// <summary>
    /// The smoothing taps sum to 1 and the detail taps to 0, so a constant run of 10 gives 10 and 0
    /// respectively.
    /// </summary>
    public static readonly double[] SmoothingKernel = { 0.25, 0.5, 0.25 };
    public static readonly double[] DetailKernel = { -0.25, 0.5, -0.25 }; 
}

public class ExponentialWeightMap : IFireFrameConverter
{
    private readonly double _sigma;

    public ExponentialWeightMap(double sigma)
    {
        _sigma = sigma;
    }

    public DoubleMatrix ConvertFrame(PixelBufferDescriptor frame)
    {
        int w = frame.Height;
        int h = frame.Width;
        // w and h hold the frame's height and width. hw and hh count whole 2x2 cells, so an odd
        // last row or column is never written, and the three responses are read with row length
        // hh.
        int hw = (w - 1) / 2;
        int hh = (h - 1) / 2;

        WaveletTransform channelOrWorker = new WaveletTransform(frame);

        DoubleMatrix laplacianR = channelOrWorker.GetHorizontalDetail();
        DoubleMatrix laplacianG = channelOrWorker.GetHorizontalApproximation();
        DoubleMatrix laplacianB = channelOrWorker.GetVerticalApproximation();

        DoubleMatrix resultEdges = new DoubleMatrix(h, w);

        for (int i = 0; i < hw; i++)
        {
            for (int j = 0; j < hh; j++)
            {
                int ij = hh * i + j;

                double sum = Math.Abs(laplacianR.Data[ij]) + Math.Abs(laplacianG.Data[ij]) + Math.Abs(laplacianB.Data[ij]);

                // This maps the non-negative sum into [0, 1): a sum of 0 gives 0, a sum equal to
                // _sigma gives 0.5, and twice _sigma gives 0.75.
                sum = 1 - Math.Pow(2, -sum / _sigma);

                resultEdges.Data[2 * j + h * (2 * i)] = sum;
                resultEdges.Data[2 * j + 1 + h * (2 * i)] = sum;
                resultEdges.Data[2 * j + h * (2 * i + 1)] = sum;
                resultEdges.Data[2 * j + 1 + h * (2 * i + 1)] = sum; 
            }
        }

        return resultEdges;
    }
}
