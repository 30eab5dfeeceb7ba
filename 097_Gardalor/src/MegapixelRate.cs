/*
 * Converts a frame size and a frame rate into megapixels per second, and records the UTC time of
 * construction. For example, 1280x720 at 25 fps gives 921,600 × 25 / 1,000,000 = 23.04.
 */
using System;
using Gardalor;
class MegapixelRate
{
    public double Megapixels;
    public double PixelRate;
    public DateTime CreatedUtc = DateTime.UtcNow;
    public MegapixelRate(Int32Size size, double framesPerSecond)
    {
        double pixelsPerSecond = framesPerSecond * (size.Width * size.Height);
        Megapixels = pixelsPerSecond / 1000000;
    }
}
