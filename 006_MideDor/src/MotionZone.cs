/// <summary>
/// Holds one detection zone as an id plus left, right, top and bottom edges, and derives Width and
/// Height once in the constructor. For example, x 0.25 and right 0.75 give width 0.5. The static
/// fields give 0 and 65535 as coordinate bounds.
/// </summary>
public class MotionZone
{
    public readonly int Id;
    public readonly double X;
    public readonly double Right;
    public readonly double Y;
    public readonly double Bottom;
    public readonly double Width;
    public readonly double Height;

    public MotionZone(int id, double x, double right, double y, double bottom)
    {
        this.X = x;
        this.Right = right;
        this.Y = y;
        this.Bottom = bottom;

        this.Width = right - x;
        this.Height = bottom - y;

        this.Id = id;
    }

    public static double ZeroX = 0D;
    public static double ZeroY = 0D;
    public static double MaxY = 65535D;
    public static double MaxX = 65535D;
}
