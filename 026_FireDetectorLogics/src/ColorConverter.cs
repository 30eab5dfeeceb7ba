/// <summary>The fire pixels' HSL (ToHsl) in the scale their classifiers take: hue in degrees, the rest in percent.</summary>
static partial class ColorConverter
{
    /// <summary>Hue 0 to 360, saturation and lightness 0 to 100, from blue, green and red (0 to 255).</summary>
    public static void ConvertBgr(double blue, double green, double red, out double hue, out double saturation, out double lightness)
    {
        ToHsl((byte)red, (byte)green, (byte)blue, out hue, out saturation, out lightness);
        saturation *= 100;
        lightness *= 100;
    }
}
