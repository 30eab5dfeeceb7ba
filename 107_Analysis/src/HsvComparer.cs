using System;

/// <summary>
/// Whether two colours (hue in degrees, saturation and value 0..1, as ColorConverter.RgbToHsv gives them) are of
/// one kind: a grey and a coloured one never are; two coloured ones are when their hues lie within 15 degrees
/// (across 360), as HueMatcher takes it. Lightness is the caller's test.
/// </summary>
public static class HsvComparer
{
	private const double AchromaticChroma = 0.1;
	private const double MaxHueDifference = 15.0;

	public static bool IsSimilar(double h1, double s1, double v1, double h2, double s2, double v2)
	{
		bool grey1 = s1 * v1 < AchromaticChroma;
		bool grey2 = s2 * v2 < AchromaticChroma;
		if (grey1 != grey2)
			return false;
		if (grey1)
			return true;
		double difference = Math.Abs(h1 - h2);
		return Math.Min(difference, 360.0 - difference) < MaxHueDifference;
	}
}
