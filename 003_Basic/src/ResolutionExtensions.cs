/*
 * Formats a Resolution as width and height joined by x, for example 1920x1080.
 */
using Gardalor.IpDevices.Util;

public static class ResolutionExtensions
{
    public static string ToResolutionString(this Resolution res)
    {
        return string.Format("{0}x{1}", res.Width, res.Height);
    }
}
