/// <summary>
/// Stores a rectangle as left, top, width and height doubles fixed at construction. Public static
/// defaults, which can be reassigned, describe a 12 by 8 area at the origin.
/// </summary>
public class ViewRectangle2
{
    public readonly double Left;
    public readonly double Top;
    public readonly double Width;
    public readonly double Height;

    public ViewRectangle2(double left, double top, double width, double height)
    {
        this.Left = left;
        this.Top = top;
        this.Width = width;
        this.Height = height;
    }

    public static double DefaultLeft = 0;
    public static double DefaultTop = 0;
    public static double DefaultWidth = 12;
    public static double DefaultHeight = 8;
}
