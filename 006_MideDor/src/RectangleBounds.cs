/// <summary>
/// Holds fixed rectangle edges and derives size from them, so left 10 and right 50 give Width 40;
/// the reference size is shared, settable static state.
/// </summary>
public class RectangleBounds
{
	public readonly double Left;
	public readonly double Right;
	public readonly double Top;
	public readonly double Bottom;
	public readonly double Width;
	public readonly double Height;
	
	public static double ReferenceWidth  = 1280;
	public static double ReferenceHeight = 1024;
	
	public RectangleBounds(double left, double top, double right, double bottom)
	{
		Left   = left;
		Top    = top;
		Right  = right;
		Bottom = bottom;
		Width  = right - left;
		Height = bottom - top;
	}
}
