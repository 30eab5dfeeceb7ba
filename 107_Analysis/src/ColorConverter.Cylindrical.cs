using System;

/// <summary>
/// The rest of the analysis's colour conversions: grey test, HSL, HSV and the cylindrical (hue angle, relative
/// radius, height) form the colour distances use.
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
	/// z: the height on the grey axis (max channel, 0..1). z * ro is the chroma: the HSV cylinder.
	/// </summary>
	public static void ToCylindrical(byte r, byte g, byte b, out double phi, out double ro, out double z)
	{
		RgbToHsv(r, g, b, out phi, out ro, out z);
	}

	/// <summary>
	/// Channels 0..255 to hue in degrees (0..360, 0 for a grey), saturation and value in 0..1.
	/// </summary>
	public static void RgbToHsv(double r, double g, double b, out double hue, out double saturation, out double value)
	{
		double max = Math.Max(r, Math.Max(g, b));
		double min = Math.Min(r, Math.Min(g, b));
		double chroma = max - min;
		value = max / 255.0;
		saturation = max <= 0.0 ? 0.0 : chroma / max;
		if (chroma <= 0.0)
			hue = 0.0;
		else if (max == r)
			hue = 60.0 * ((g - b) / chroma);
		else if (max == g)
			hue = 60.0 * ((b - r) / chroma + 2.0);
		else
			hue = 60.0 * ((r - g) / chroma + 4.0);
		if (hue < 0.0)
			hue += 360.0;
	}

	/// <summary>
	/// One HSV component of a colour: 0 the value (brightness, on the channels' 0..255 scale, as the image
	/// filters threshold it), 1 the saturation (0..1), 2 the hue in degrees.
	/// </summary>
	public static double CalculateHSV(double r, double g, double b, int component)
	{
		RgbToHsv(r, g, b, out double hue, out double saturation, out double value);
		return component == 0 ? value * 255.0 : component == 1 ? saturation : hue;
	}

	/// <summary>
	/// One component of a colour in H, S, V order: 0 the hue in degrees, 1 the saturation and 2 the value, both on
	/// the channels' 0..255 scale (the value is the brightness the clusterer's value classes bound).
	/// </summary>
	public static double ComputeGrayLevel(double r, double g, double b, int component)
	{
		RgbToHsv(r, g, b, out double hue, out double saturation, out double value);
		return component == 2 ? value * 255.0 : component == 1 ? saturation * 255.0 : hue;
	}
}

static partial class ColorConverter
{
	// Half width of a hue sector around red (0), yellow (60), green (120), cyan (180), blue (240), magenta (300):
	// wider than 30 degrees, so neighbouring sectors overlap.
	private const double HueSectorHalfWidth = 40.0;

	/// <summary>
	/// A pixel's flags: every hue sector its hue lies in, or white/neutral for a grey (white only when light).
	/// </summary>
	public static ColorFlags GetColorFlags(byte r, byte g, byte b)
	{
		return Classify(r, g, b, HueSectorHalfWidth);
	}

	/// <summary>
	/// A colour's one class: the nearest hue sector, or neutral for a grey.
	/// </summary>
	public static ColorFlags ClassifyColor(byte r, byte g, byte b)
	{
		return Classify(r, g, b, 30.0);
	}

	private static ColorFlags Classify(byte r, byte g, byte b, double halfWidth)
	{
		ColorFlags flags = new ColorFlags();
		flags.IsSkin = IsSkinTone(r, g, b);
		if (IsAchromatic(r, g, b))
		{
			int max = Math.Max(r, Math.Max(g, b));
			flags.IsNeutral = true;
			flags.IsWhite = max >= 128;
			flags.IsBlack = max < DarkLevel;
			flags.IsGray = !flags.IsWhite && !flags.IsBlack;
			return flags;
		}
		ToCylindrical(r, g, b, out double phi, out double ro, out double z);
		flags.IsOrange = InSector(phi, 30.0, halfWidth / 2.0);
		flags.IsBrown = InSector(phi, 30.0, halfWidth / 2.0) && z < BrownValue;
		flags.IsRed = InSector(phi, 0.0, halfWidth);
		flags.IsYellow = InSector(phi, 60.0, halfWidth);
		flags.IsGreen = InSector(phi, 120.0, halfWidth);
		flags.IsCyan = InSector(phi, 180.0, halfWidth);
		flags.IsBlue = InSector(phi, 240.0, halfWidth);
		flags.IsMagenta = InSector(phi, 300.0, halfWidth);
		return flags;
	}

	// An orange hue darker than this value (0..1) is brown.
	private const double BrownValue = 0.6;

	// A neutral whose brightest channel stays under this is black.
	private const int DarkLevel = 48;

	public static bool IsWhite(byte r, byte g, byte b)
	{
		return GetColorFlags(r, g, b).IsWhite;
	}

	/// <summary>
	/// Skin: red leads, clearly ahead of green and blue, with enough light and spread.
	/// </summary>
	public static bool IsSkinTone(byte r, byte g, byte b)
	{
		int max = Math.Max(r, Math.Max(g, b));
		int min = Math.Min(r, Math.Min(g, b));
		return r > 95 && g > 40 && b > 20 && max - min > 15 && r - g > 15 && r > b;
	}

	private static bool InSector(double phi, double centre, double halfWidth)
	{
		double d = Math.Abs(phi - centre) % 360.0;
		return Math.Min(d, 360.0 - d) <= halfWidth;
	}
}
