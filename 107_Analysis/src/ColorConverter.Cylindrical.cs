using System;

/// <summary>
/// The rest of the analysis's colour conversions: grey test, HSL and the cylindrical (hue angle, relative radius,
/// height) form the colour distances use.
/// </summary>
static partial class ColorConverter
{
	// A colour whose channels spread by less than this share of the full scale counts as grey.
	private const double AchromaticChroma = 0.1;

	public static bool IsAchromatic(byte r, byte g, byte b)
	{
		int max = Math.Max(r, Math.Max(g, b));
		int min = Math.Min(r, Math.Min(g, b));
		return (max - min) / 255.0 < AchromaticChroma;
	}

	/// <summary>
	/// Hue in degrees (0..360), saturation and lightness in 0..1.
	/// </summary>
	public static void ToHsl(byte r, byte g, byte b, out double hue, out double saturation, out double lightness)
	{
		System.Drawing.Color c = System.Drawing.Color.FromArgb(r, g, b);
		hue = c.GetHue();
		saturation = c.GetSaturation();
		lightness = c.GetBrightness();
	}

	/// <summary>
	/// phi: hue in degrees; ro: the radius from the grey axis relative to the height (chroma / max channel);
	/// z: the height on the grey axis (max channel, 0..1). z * ro is the chroma.
	/// </summary>
	public static void ToCylindrical(byte r, byte g, byte b, out double phi, out double ro, out double z)
	{
		int max = Math.Max(r, Math.Max(g, b));
		int min = Math.Min(r, Math.Min(g, b));
		phi = System.Drawing.Color.FromArgb(r, g, b).GetHue();
		z = max / 255.0;
		ro = max == 0 ? 0.0 : (max - min) / (double)max;
	}
}
