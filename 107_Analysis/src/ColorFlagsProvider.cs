using System.Threading;

/// <summary>
/// The colour flags of every colour, looked up in a table of 32 levels a channel (ColorConverter.GetColorFlags
/// of each cell's middle colour), and the colour distance the cluster merging compares.
/// </summary>
public static class ColorFlagsProvider
{
	private const int Shift = 3;
	private const int Levels = 256 >> Shift;
	private static ColorFlags[] _table;

	public static void Init()
	{
		ColorFlags[] table = new ColorFlags[Levels * Levels * Levels];
		int half = (1 << Shift) / 2;
		for (int r = 0; r < Levels; r++)
			for (int g = 0; g < Levels; g++)
				for (int b = 0; b < Levels; b++)
					table[(r * Levels + g) * Levels + b] = ColorConverter.GetColorFlags(
						(byte)((r << Shift) + half), (byte)((g << Shift) + half), (byte)((b << Shift) + half));
		Interlocked.CompareExchange(ref _table, table, null);
	}

	public static ColorFlags GetFlags(byte r, byte g, byte b)
	{
		if (_table == null)
			Init();
		return _table[((r >> Shift) * Levels + (g >> Shift)) * Levels + (b >> Shift)];
	}

	public static double ColorDistance(byte r1, byte g1, byte b1, byte r2, byte g2, byte b2)
	{
		return ColorClusterAnalyzer.ComputeColorDistance(r1, g1, b1, r2, g2, b2);
	}
}
