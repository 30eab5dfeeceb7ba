/// <summary>
/// Rectangle given by its four edges, with Width and Height computed once in the constructor as
/// Right − Left and Bottom − Top; for example, (10, 20, 110, 70) gives 100 by 50. The edges are not
/// reordered, so swapped edges give negative sizes. The static 320 by 240 defaults can be
/// reassigned.
/// </summary>
public class FrameRegion
{
    public readonly double Left;
    public readonly double Top;
    public readonly double Right;
    public readonly double Bottom;
    public readonly double Width;
    public readonly double Height;

    public FrameRegion(double left, double top, double right, double bottom)
    {
        Left = left;
        Top = top;
        Right = right;
        Bottom = bottom;

        Width = Right - Left;
        Height = Bottom - Top;
    }

    public static double DefaultWidth = 320.0;
    public static double DefaultHeight = 240.0;
}
