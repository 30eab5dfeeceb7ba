using System;

/// <summary>
/// The analysis's colour conversions: 8-bit sRGB (0..255 a channel) to CIE L*a*b* under the D65 white point.
/// </summary>
static partial class ColorConverter
{
	private const double WhiteX = 0.95047;
	private const double WhiteY = 1.0;
	private const double WhiteZ = 1.08883;

	public static void RGB2Lab(double r, double g, double b, out double l, out double a, out double bb)
	{
		double rl = ToLinear(r / 255.0);
		double gl = ToLinear(g / 255.0);
		double bl = ToLinear(b / 255.0);

		double x = (0.4124564 * rl + 0.3575761 * gl + 0.1804375 * bl) / WhiteX;
		double y = (0.2126729 * rl + 0.7151522 * gl + 0.0721750 * bl) / WhiteY;
		double z = (0.0193339 * rl + 0.1191920 * gl + 0.9503041 * bl) / WhiteZ;

		double fx = LabF(x);
		double fy = LabF(y);
		double fz = LabF(z);

		l = 116.0 * fy - 16.0;
		a = 500.0 * (fx - fy);
		bb = 200.0 * (fy - fz);
	}

	/// <summary>
	/// The same conversion into fields the caller already holds: L, a and b in that order.
	/// </summary>
	public static void ToLab(double r, double g, double b, ref double l, ref double a, ref double bb)
	{
		RGB2Lab(r, g, b, out l, out a, out bb);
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

	/// <summary>The pens the clusters are drawn with, one a cluster in list order.</summary>
	public static System.Drawing.Pen[] corp_color()
	{
		System.Drawing.Color[] colors =
		{
			System.Drawing.Color.Red, System.Drawing.Color.Lime, System.Drawing.Color.Blue, System.Drawing.Color.Yellow,
			System.Drawing.Color.Magenta, System.Drawing.Color.Cyan, System.Drawing.Color.Orange, System.Drawing.Color.Purple,
			System.Drawing.Color.Brown, System.Drawing.Color.Pink, System.Drawing.Color.Olive, System.Drawing.Color.Teal
		};
		return Array.ConvertAll(colors, c => new System.Drawing.Pen(c));
	}

	/// <summary>The distance of two colours in L*a*b* (CIE 1976): about 2 is barely seen, over 15 another colour.</summary>
	public static double ColorDistance(double l1, double a1, double b1, double l2, double a2, double b2)
	{
		return Math.Sqrt((l1 - l2) * (l1 - l2) + (a1 - a2) * (a1 - a2) + (b1 - b2) * (b1 - b2));
	}

	private static double ToLinear(double c)
	{
		return c <= 0.04045 ? c / 12.92 : Math.Pow((c + 0.055) / 1.055, 2.4);
	}

	private static double LabF(double t)
	{
		const double delta = 6.0 / 29.0;
		return t > delta * delta * delta ? Math.Pow(t, 1.0 / 3.0) : t / (3.0 * delta * delta) + 4.0 / 29.0;
	}
}
