/// <summary>
/// Holds one detection area of a given type as fixed edges, with width and height derived as Right
/// minus Left and Bottom minus Top (edges 100 and 400 give 300). The static bounds of 0 to 9000 by
/// 0 to 12000 are public and writable, and the constructor does not check against them.
/// </summary>
public class DetectionArea2
{

    public readonly MideDor.DevCon.CNB.Detection.DetectionAreaType AreaType;
    public readonly double Left, Right;
    public readonly double Top, Bottom;
    public readonly double Width, Height;

    public DetectionArea2(MideDor.DevCon.CNB.Detection.DetectionAreaType cp, double x, double x_, double y, double y_)
    {
        AreaType = cp;
        Left = x;
        Right = x_;
        Top = y;
        Bottom = y_;

        Width = x_ - x;
        Height = y_ - y;
    }


    public static double MinX = 0.0;
    public static double MinY = 0.0;

    public static double MaxX = 9000.0;
    public static double MaxY = 12000.0;
}
