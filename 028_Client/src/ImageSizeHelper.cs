using System.Drawing;

/// <summary>
/// Picture sizes of the shelf editor: a size scaled, keeping its sides' ratio, so that its longer side is the given length.
/// </summary>
internal static class ImageSizeHelper
{
    public static Size FitToMaxSide(Size size, int maxSide)
    {
        var longest = size.Width > size.Height ? size.Width : size.Height;
        if (longest <= 0)
            return size;
        var scale = (double)maxSide / longest;
        return new Size((int)(size.Width * scale), (int)(size.Height * scale));
    }
}
