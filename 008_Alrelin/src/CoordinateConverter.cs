/// <summary>
/// The people counter's part of the coordinate conversions (056's CoordinateConverter holds the tracker's, out yet):
/// a point given as shares of a picture's width and height, in the picture's pixels.
/// </summary>
public static partial class CoordinateConverter
{
    public static ShortPoint NormalizeToShort(WinPoint point, int width, int height)
    {
        return new ShortPoint { X = (short)(point.X * width), Y = (short)(point.Y * height) };
    }
}
