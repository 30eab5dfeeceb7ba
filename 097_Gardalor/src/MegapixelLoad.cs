/*
 * Converts a frame size and frame rate into megapixels per second; 1920x1080 at 25 fps gives
 * 51.84.
 */
using System;

internal class MegapixelLoad
{
    public double LoadMps;
    public double PeakMps;
    public DateTime CreatedUtc = DateTime.UtcNow;

    public MegapixelLoad(FrameSize frameSize, double framesPerSecond)
    {
        var pixelsPerSecond = framesPerSecond * (frameSize.Width * frameSize.Height);
        LoadMps = pixelsPerSecond / 1E+06;
    }
}
