/*
 * Estimates a colour cast of an image against a neutral gray of 200 and, when the cast is small,
 * divides it out of the pixels in place. The average comes from GetAverageNonEmptyColor, the three
 * gain factors are returned through r, g and b, and the average colour is the return value.
 */
using System.Drawing;
using Gardalor.Analysis;
using CommonTools;

public static partial class IlluminationNormalizer
{
    public static unsafe Color CalcTenebrityParam(MotionMap bgBlurred, byte[] pict, int width, int height, ref double r, ref double g, ref double b)
    {
        double kr, kg, kb;
        byte r1, b1, g1;
        int tot = width * height * 3;
        Color bgColor = Color.FromArgb(255, 200, 200, 200);
        kr = kg = kb = 0;
        Color current = Color.FromArgb(255, 0, 0, 0);
        current = GetAverageNonEmptyColor(pict, width, height);

        if (current.R > 0 || current.B > 0 || current.G > 0)
        {
            // Scales so that the average's brightness matches the gray; e.g. average (220,200,180)
            // sums to 600, so og is 1 and kr is 1.1.
            double og = (double)(bgColor.R + bgColor.G + bgColor.B) / (double)(current.R + current.G + current.B);
            kr = og * current.R / bgColor.R;
            kg = og * current.G / bgColor.G;
            kb = og * current.B / bgColor.B;

            // Pulls each factor 30% back towards 1, so 1.1 becomes 1.07 and 0.9 becomes 0.93.
            kr = (kr - 1) * 0.7 + 1;
            kg = (kg - 1) * 0.7 + 1;
            kb = (kb - 1) * 0.7 + 1;
        }

        // Only casts with every factor strictly between 0.8 and 1.2 are corrected; a black average
        // leaves all factors 0 and the image unchanged.
        if ((kr > 0.8) && (kr < 1.2) && (kg > 0.8) && (kg < 1.2) && (kb > 0.8) && (kb < 1.2))
        {
            fixed (byte* ptr = pict)
            {
                for (int k = 0; k < tot; k += 3)
                {
                    b1 = *(ptr + 0 + k);
                    g1 = *(ptr + 1 + k);
                    r1 = *(ptr + 2 + k);
                    double x = b1;
                    double y = g1;
                    double z = r1;
                    // Dividing by a factor below 1 can exceed 255, hence the clamp.
                    x /= kb;
                    if (x > 255) x = 255;
                    b1 = (byte)x;
                    y /= kg;
                    if (y > 255) y = 255;
                    g1 = (byte)y;
                    z /= kr;
                    if (z > 255) z = 255;
                    r1 = (byte)z;
                    *(ptr + 0 + k) = b1;
                    *(ptr + 1 + k) = g1;
                    *(ptr + 2 + k) = r1;
                }
            }
        }

        r = kr;
        g = kg;
        b = kb;

        return current;
    }
}
