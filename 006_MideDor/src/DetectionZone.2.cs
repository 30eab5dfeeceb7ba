/// <summary>
/// Stores a zone's edges and derives Width and Height from them, e.g. left 0.1 and right 0.5 give
/// width 0.4; the static MinX to MaxY set the 0–9999 coordinate range that zone positions are
/// normalized against.
/// </summary>
public class DetectionZone {
    
    public readonly double Left;
    public readonly double Right;
    public readonly double Top;
    public readonly double Bottom;
    public readonly double Width;
    public readonly double Height;

    public DetectionZone(double startX, double endX, double startY, double endY) {
        Left = startX;
        Right = endX;
        Top = startY;
        Bottom = endY;
        Width = Right - Left;
        Height = Bottom - Top;
    }
    public static double MinX = 0;
    public static double MinY = 0;
    public static double MaxX = 9999;
    public static double MaxY = 9999;

}
