using System;

/// <summary>
/// The colour conversions and the colour difference the interactive search's indexes compare clothes and car colours
/// with (IndexDistances): RGB (0..255) to CIE L*a*b* (ColorConversion's sRGB/D65 conversion) and the CIEDE2000
/// difference of two L*a*b* colours, in hundredths (the scale of the indexes' colour limits, 0.055 for a
/// person's upper clothes).
/// </summary>
internal static class ColorSpace
{
    public static void Rgb2Lab(byte r, byte g, byte b, out double l, out double a, out double bb)
    {
        ColorConversion.RgbToLab(r, g, b, out l, out a, out bb);
    }

    public static void RGBtoLAB(double r, double g, double b, out double l, out double a, out double bb)
    {
        ColorConversion.RgbToLab(r, g, b, out l, out a, out bb);
    }

    /// <summary>The CIEDE2000 colour difference (kL = kC = kH = 1) divided by 100.</summary>
    public static double CalculateCieDe2000(double l1, double a1, double b1, double l2, double a2, double b2)
    {
        double c1 = Math.Sqrt(a1 * a1 + b1 * b1), c2 = Math.Sqrt(a2 * a2 + b2 * b2);
        double cMean7 = Math.Pow((c1 + c2) / 2, 7);
        double g = 0.5 * (1 - Math.Sqrt(cMean7 / (cMean7 + Math.Pow(25, 7))));
        double a1p = (1 + g) * a1, a2p = (1 + g) * a2;
        double c1p = Math.Sqrt(a1p * a1p + b1 * b1), c2p = Math.Sqrt(a2p * a2p + b2 * b2);
        double h1p = Hue(a1p, b1), h2p = Hue(a2p, b2);

        double dLp = l2 - l1, dCp = c2p - c1p, dhp = 0;
        if (c1p * c2p != 0)
        {
            dhp = h2p - h1p;
            if (dhp > 180) dhp -= 360;
            else if (dhp < -180) dhp += 360;
        }
        double dHp = 2 * Math.Sqrt(c1p * c2p) * Math.Sin(Rad(dhp / 2));

        double lMean = (l1 + l2) / 2, cMeanP = (c1p + c2p) / 2, hMeanP = h1p + h2p;
        if (c1p * c2p != 0)
            hMeanP = Math.Abs(h1p - h2p) <= 180 ? hMeanP / 2 : (hMeanP < 360 ? (hMeanP + 360) / 2 : (hMeanP - 360) / 2);
        double t = 1 - 0.17 * Math.Cos(Rad(hMeanP - 30)) + 0.24 * Math.Cos(Rad(2 * hMeanP))
                   + 0.32 * Math.Cos(Rad(3 * hMeanP + 6)) - 0.20 * Math.Cos(Rad(4 * hMeanP - 63));
        double dTheta = 30 * Math.Exp(-Math.Pow((hMeanP - 275) / 25, 2));
        double cMeanP7 = Math.Pow(cMeanP, 7);
        double rc = 2 * Math.Sqrt(cMeanP7 / (cMeanP7 + Math.Pow(25, 7)));
        double l50 = (lMean - 50) * (lMean - 50);
        double sl = 1 + 0.015 * l50 / Math.Sqrt(20 + l50), sc = 1 + 0.045 * cMeanP, sh = 1 + 0.015 * cMeanP * t;
        double rt = -Math.Sin(Rad(2 * dTheta)) * rc;

        double x = dLp / sl, y = dCp / sc, z = dHp / sh;
        return Math.Sqrt(x * x + y * y + z * z + rt * y * z) / 100;
    }

    private static double Hue(double a, double b)
    {
        if (a == 0 && b == 0)
            return 0;
        double h = Math.Atan2(b, a) * 180 / Math.PI;
        return h < 0 ? h + 360 : h;
    }

    private static double Rad(double degrees)
    {
        return degrees * Math.PI / 180;
    }
}
