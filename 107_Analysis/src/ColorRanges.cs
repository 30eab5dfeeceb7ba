using System;

/// <summary>
/// HSV ranges the colour clusterers share: which colours have no hue that counts (greys, whites,
/// blacks) and which two chromatic colours are alike enough to merge.
/// </summary>
public static class ColorRanges
{
	// Below this saturation, or this value, the hue of a colour is noise.
	private const double AchromaticSaturation = 0.15;
	private const double AchromaticValue = 0.15;

	// Two chromatic colours are alike within these hue, saturation and value differences.
	private const double SimilarHue = 20.0;
	private const double SimilarSaturation = 0.3;
	private const double SimilarValue = 0.3;

	/// <summary>
	/// Table indexes: hue in degrees (0..359), saturation and value in percent (0..99).
	/// </summary>
	public static bool IsAchromatic(int hueIndex, int saturationIndex, int valueIndex)
	{
		return IsAchromatic((double)hueIndex, saturationIndex / 100.0, valueIndex / 100.0);
	}

	/// <summary>
	/// Hue in degrees, saturation and value in 0..1 (ColorConverter.RgbToHsv).
	/// </summary>
	public static bool IsAchromatic(double hue, double saturation, double value)
	{
		return saturation < AchromaticSaturation || value < AchromaticValue;
	}

	public static bool AreSimilar(double firstHue, double firstSaturation, double firstValue, double secondHue, double secondSaturation, double secondValue)
	{
		double hueDistance = Math.Abs(firstHue - secondHue) % 360.0;
		hueDistance = Math.Min(hueDistance, 360.0 - hueDistance);
		return hueDistance <= SimilarHue
			&& Math.Abs(firstSaturation - secondSaturation) <= SimilarSaturation
			&& Math.Abs(firstValue - secondValue) <= SimilarValue;
	}
}
