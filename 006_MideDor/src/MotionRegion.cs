/// <summary>
/// Holds a rectangle by its four edges, fixed at construction; the static reference sizes are
/// writable and shared.
/// </summary>
public class MotionRegion
{
     public static double ReferenceWidth = 320d;
     public static double ReferenceHeight = 240d;

     public readonly double Left;
     public readonly double Top;
     public readonly double Right;
     public readonly double Bottom;
     public readonly double Width;
     public readonly double Height;

     public MotionRegion(double left, double top, double right, double bottom)
     {
          Left = left;
          Top = top;
          Right = right;
          Bottom = bottom;
          // No ordering check: right below left gives a negative width.
          Width = Right - Left;
          Height = Bottom - Top;
     }
}
