/// <summary>
/// Immutable rectangle given by its edges, with Width and Height computed once as right minus left
/// and bottom minus top; edges 10, 330, 20, 200 give 320 by 180. The static defaults can be changed
/// and are separate from any instance.
/// </summary>
public class ScreenRegion
{
    public readonly double Left;
    public readonly double Right;

    public readonly double Top;
    public readonly double Bottom;

    public readonly double Width;
    public readonly double Height;

    /// <param name="left">Левая граница</param>
    /// <param name="right">Правая граница</param>
    /// <param name="top">Верхняя граница</param>
    /// <param name="bottom">Нижняя граница</param>
    public ScreenRegion(double left, double right, double top, double bottom)
    {
        Left = left;
        Right = right;
        Top = top;
        Bottom = bottom;
        Width = right - left;
        Height = bottom - top;
    }

    public static double DefaultLeft = 0;
    public static double DefaultTop = 0;
    public static double DefaultWidth = 320;
    public static double DefaultHeight = 180;
}
