/// <summary>
/// Immutable rectangle stored as four edges, with Width and Height computed once in the constructor
/// as right minus left and bottom minus top, so reversed edges give negative sizes; the static grid
/// values stay reassignable.
/// </summary>
public class DetectionZone
{
    public readonly double Left;
    public readonly double Right;
    public readonly double Top;
    public readonly double Bottom;
    public readonly double Width;
    public readonly double Height;
    public DetectionZone(double left, double right, double top, double bottom)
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
    public static double GridColumns = 9999;
    public static double GridRows = 9999;
}
