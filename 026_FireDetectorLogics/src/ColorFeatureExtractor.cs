/// <summary>
/// Base for per-pixel color scorers. ConvertFrame reads three bytes per pixel in blue, green, red
/// order, stepping rows by frame.Stride, and stores ScorePixel's result in a matrix with
/// frame.Width entries per row. Subclasses supply ScorePixel and IsAvailable, and may replace
/// ConvertFrame.
/// </summary>
public abstract class ColorFeatureExtractor : IFireFrameConverter
{
    public static string ImagesFolder = "D:\\SmokeDetector\\ImagesFire";

    public abstract bool IsAvailable();

    public abstract double ScorePixel(byte b, byte g, byte r);

    public virtual unsafe DoubleMatrix ConvertFrame(PixelBufferDescriptor frame)
    {
        int w = frame.Height;
        int h = frame.Width;
        int rgbLength = frame.Stride;

        DoubleMatrix filteredBitmap = new DoubleMatrix(h, w);
        for (int i = 0; i < w; i++)
        {
            for (int j = 0; j < h; j++)
            {
                int ij = i * rgbLength + j * 3;
                byte b = frame.Data[ij + 0];
                byte g = frame.Data[ij + 1];
                byte r = frame.Data[ij + 2];

                filteredBitmap.Data[j + i * h] = ScorePixel(b, g, r);
            }
        }
        return filteredBitmap;
    }
}
