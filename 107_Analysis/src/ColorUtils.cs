using System;

/// <summary>
/// The grey and hue-angle tests ColorClusterer3 makes on HSV colours (hue in degrees 0..359; saturation and value as
/// given by its callers).
/// </summary>
public static class ColorUtils
{
	// Two coloured clusters whose hues lie within this many degrees of each other are one colour (half a hue sector of
	// ColorFlags; value chosen).
	private const double HueAngle = 30.0;

	/// <summary>Saturation and value in percent (0..99).</summary>
	public static bool IsGray(int hue, int saturation, int value)
	{
		return IsGray((double)hue, saturation / 100.0, value / 100.0);
	}

	/// <summary>Saturation and value in 0..1: grey as ColorConverter.IsAchromatic finds it.</summary>
	public static bool IsGray(double hue, double saturation, double value)
	{
		byte r, g, b;
		ColorConversion.HsvToRgb(hue, saturation, value, out r, out g, out b);
		return ColorConverter.IsAchromatic(r, g, b);
	}

	/// <summary>Two coloured colours (hue, saturation, value) whose hues are within HueAngle degrees round the circle.</summary>
	public static bool IsInAngle(double hue1, double saturation1, double value1, double hue2, double saturation2, double value2)
	{
		double difference = Math.Abs(hue1 - hue2) % 360.0;
		return Math.Min(difference, 360.0 - difference) <= HueAngle;
	}
}
