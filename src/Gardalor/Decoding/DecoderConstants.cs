/*
 * Holds fixed decoder settings: a default 800 by 600 frame size, a ten-second timeout, count
 * bounds, a threshold, an angle and ratio bounds.
 */
namespace Gardalor.Decoding
{
  class DecoderConstants
  {
    public static readonly Int32Size DefaultFrameSize = new Int32Size(800, 600);
    public const int    TimeoutMilliseconds = 10000;
    public const int    MinCount = 3;
    public const int    MaxCount = 6;
    public const int    Threshold = 70;
    public const double Angle = 80.0;
    public const double LowerRatio = 0.7;
    public const double UpperRatio = 0.9;
  }
}
