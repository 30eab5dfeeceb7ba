namespace Gardalor.Analysis
{
    /// <summary>The pixel layout an analyst takes its frames in.</summary>
    public enum VAPixelFormat
    {
        Grayscale,
        RGB24,
        VAPixelFormatBGR24,
        YUYV
    }
}
