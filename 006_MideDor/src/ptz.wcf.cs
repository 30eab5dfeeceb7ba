/// <summary>
/// Holds a rectangle given by its left, top, right and bottom edges, with Width and Height worked
/// out once in the constructor. For example, (10, 20, 330, 260) gives 320 by 240. The static
/// defaults start at 320 and 240.
/// </summary>
public class ViewBounds
{
    public readonly double Width;
    public readonly double Height;
    public readonly double Left;
    public readonly double Top;
    public readonly double Right;
    public readonly double Bottom;
    public ViewBounds(double left, double top, double right, double bottom)
    {
        this.Left = left;
        this.Top = top;
        this.Right = right;
        this.Bottom = bottom;
        Width = Right - Left;
        Height = Bottom - Top;
    }
    public static double DefaultWidth = 320;
    public static double DefaultHeight = 240;
}
