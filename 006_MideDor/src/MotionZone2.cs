/*
 * Holds an immutable rectangle in normalized coordinates with Width and Height derived from its
 * edges, plus the static limits that camera coordinates are divided by.
 */
#region Using Directives


#endregion

public class MotionZone2
{
    public readonly double Left;
    public readonly double Right;
    public readonly double Top;
    public readonly double Bottom;
    public readonly double Width;
    public readonly double Height;

    /// <summary>
    /// Width is right minus left, so 0.1 and 0.3 give 0.2.
    /// </summary>
    public MotionZone2(double left, double right, double top, double bottom)
    {
        Left = left;
        Right = right;
        Top = top;
        Bottom = bottom;
        Width = right - left;
        Height = bottom - top;
    }
    public static double MinX = 0;
    public static double MinY = 0;
    public static double MaxX = 9999;
    public static double MaxY = 9999;
}
