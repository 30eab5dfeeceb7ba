using System;

/// <summary>
/// The analysis's colour conversions: 8-bit sRGB (0..255 a channel) to CIE L*a*b* into fields the caller holds (013's
/// ColorConversion.RgbToLab, which also gives the cluster pens, the L*a*b* distance and HSV to RGB).
/// </summary>
static partial class ColorConverter
{
	/// <summary>
	/// The same conversion into fields the caller already holds: L, a and b in that order.
	/// </summary>
	public static void ToLab(double r, double g, double b, ref double l, ref double a, ref double bb)
	{
		ColorConversion.RgbToLab(r, g, b, out l, out a, out bb);
	}

	private static bool _initialized;

	/// <summary>Sets colour conversion up before pixels are read: the table of colour flags, once.</summary>
	public static void Initialize()
	{
		if (_initialized)
			return;
		ColorFlagsProvider.Init();
		_initialized = true;
	}
}
