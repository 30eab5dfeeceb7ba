public class MotionRegion3
{
	/// <summary>
	/// Region coordinates from the camera are in a 320x240 grid; dividing by these gives fractions,
	/// e.g. x 160 becomes 0.5.
	/// </summary>
	public static double ReferenceWidth = 320;
	public static double ReferenceHeight = 240;
	
	public readonly double Left; //X1
	public readonly double Top; //Y1
	public readonly double Right; //X2
	public readonly double Bottom; //Y2
	/// <summary>
	/// ширина в процентах
	/// </summary>
	public readonly double Width; //w
	/// <summary>
	/// высота в процентах
	/// </summary>
	public readonly double Height; //h
	
	
	public MotionRegion3(double left, double top, double right, double bottom)
	{
		Left = left;
		Top = top;
		Right = right;
		Bottom = bottom;
		// Width and Height are fractions of the frame when the inputs are relative, e.g. 0.25 to
		// 0.75 gives 0.5.
		Width = Right - Left;
		Height = Bottom - Top;
	}
}
