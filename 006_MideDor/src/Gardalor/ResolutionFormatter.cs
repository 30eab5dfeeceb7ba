using System.Drawing;

/// <summary>
/// A channel's video resolution as the camera drivers put it into their requests (006: GenericMJpegStream's
/// "Resolution=", the drivers that compare it with "320x240"/"640x480"): width x height.
/// </summary>
public static class ResolutionFormatter
{
    public static string ToResolutionCode(Size resolution)
    {
        return string.Format("{0}x{1}", resolution.Width, resolution.Height);
    }
}
