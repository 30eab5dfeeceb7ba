/*
 * Scores pixels in Lab space against a three-matrix WeightSet that the constructor loads from the
 * plugin resources under the application path. ConvertFrame converts every pixel, takes the frame
 * means and scores only pixels at or above those means, leaving the others unwritten.
 */
using System.IO;
using Common;

public class LabHistogramExtractor : ColorFeatureExtractor
{
    private readonly double _thresholdSmokeSigma;

    private readonly WeightSet _redBlueRatioModel;

    private readonly bool _isLoadSuccessful;

    public const string EthalonFileName = "ethalonLabHist.dat";

    public LabHistogramExtractor(double thresholdSmokeSigma)
    {
        _thresholdSmokeSigma = thresholdSmokeSigma;
        _redBlueRatioModel = new WeightSet();
        string filePath = Path.Combine(AppInfoHolder.AppInfo.AppPath,
            "Plugins", "SmokeFireDetector", "Resources", EthalonFileName);
        _isLoadSuccessful = _redBlueRatioModel.LoadMatrices(filePath);
    }

    public override bool IsAvailable()
    {
        return _isLoadSuccessful;
    }

    public override unsafe DoubleMatrix ConvertFrame(PixelBufferDescriptor bitmap)
    {
        int w = bitmap.Height;
        int h = bitmap.Width;
        int stride = bitmap.Stride;
        DoubleMatrix result = new DoubleMatrix(h, w);

        // Get the average color of frame
        double bKsi = 0;
        double gKsi = 0;
        double rKsi = 0;
        // Despite their names, the three arrays hold the three RgbToLab outputs in order, indexed
        // [column, row]. bKsi, gKsi and rKsi accumulate them in that same order.
        double[,] rasterR_ = new double[h, w];
        double[,] rasterG_ = new double[h, w];
        double[,] rasterB_ = new double[h, w];

        for (int i = 0; i < w; i++)
        {
            for (int j = 0; j < h; j++)
            {
                int ij = i * stride + j * 3;
                byte blue = bitmap.Data[ij + 0];
                byte green = bitmap.Data[ij + 1];
                byte red = bitmap.Data[ij + 2];
                ColorConversion.RgbToLab(red, green, blue, out rasterR_[j, i], out rasterG_[j, i], out rasterB_[j, i]);
                bKsi += rasterR_[j, i];
                gKsi += rasterG_[j, i];
                rKsi += rasterB_[j, i];
            }
        }
        bKsi /= w * h;
        gKsi /= w * h;
        rKsi /= w * h;

        for (int i = 0; i < w; i++)
        {
            for (int j = 0; j < h; j++)
            {
                // Besides being at or above all three means, a pixel needs its third component to
                // be no smaller than its second.
                if (rasterR_[j, i] >= bKsi && rasterG_[j, i] >= gKsi && rasterB_[j, i] >= rKsi && rasterB_[j, i] >= rasterG_[j, i])
                {
                    // The first component is binned with ScaleMin and ScaleStep, the others with
                    // ValueMin and ValueStep; with a minimum of 0 and a step of 4, a value of 9.5
                    // lands in bin 2. Values outside the model's range give indices outside its
                    // matrices.
                    int matrixI = (int) System.Math.Floor(
                        (rasterR_[j, i] - WeightSet.ScaleMin) /
                        WeightSet.ScaleStep);
                    int matrixJ = (int) System.Math.Floor(
                        (rasterG_[j, i] - WeightSet.ValueMin) /
                        WeightSet.ValueStep);
                    int matrixK = (int) System.Math.Floor(
                        (rasterB_[j, i] - WeightSet.ValueMin) /
                        WeightSet.ValueStep);

                    double P = _redBlueRatioModel.MatrixA[matrixI, matrixJ] *
                                _redBlueRatioModel.MatrixB[matrixI, matrixK] *
                                _redBlueRatioModel.MatrixC[matrixJ, matrixK];

                    // P multiplies the three pairwise bin weights and is mapped into [0, 1); a P
                    // equal to _thresholdSmokeSigma gives 0.5.
                    result.Data[j + i * h] = 1 - System.Math.Pow(2, -P / _thresholdSmokeSigma);
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Scoring needs the whole frame's means, so single-pixel scoring is not supported and only
    /// this class's ConvertFrame scores.
    /// </summary>
    public override double ScorePixel(byte b, byte g, byte r)
    {
        throw new System.NotSupportedException();
    }
}
