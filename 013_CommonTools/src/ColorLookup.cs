/*
 * Precomputes Lab values for a 128×128×128 grid of RGB levels taken at every second value, and
 * reads them back by array index instead of calling RgbToLab. BuildLookupTable must run first,
 * because until then the table is null and lim1 and lim2 are zero. LookupLab takes the sample at
 * or below each channel. InterpolateColor uses one sample only when all channels are even, and
 * otherwise averages the eight surrounding samples.
 */
using System;

public static class ColorLookup
{
    /// <summary>
    /// Flat array of Lab triples. Entry (i, j, k) starts at (i·lim1 + j·lim3 + k)·3, where each
    /// index is a channel value divided by lim2.
    /// </summary>
    private static float[] _tableColors;
    private const int lim3 = 128;
    private const int tableRGBSize = 256;
    private static int lim1;
    private static double lim2;

    public static void BuildLookupTable()
    {
        lim1 = 128*128;
        lim2 = 2;

        // 128³ triples of floats is 6,291,456 floats, about 25 MB.
        _tableColors = new float[128*128*128*3];

        int position = 0;

        for (int r = 0; r < lim3; ++r)
        {
            for (int b = 0; b < lim3; ++b)
            {
                for (int l = 0; l < lim3; ++l)
                {
                    double lTable, aTable, bTable;

                    // The loop variables r, b and l supply red, green and blue in that order,
                    // matching the index order the lookups read. Each level is the index times 2,
                    // so the top sample is 254.
                    ColorConversion.RgbToLab(r*lim2, b*lim2, l*lim2, out lTable, out aTable, out bTable);

                    position = (r*lim1 + b*lim3 + l)*3;

                    _tableColors[position] = (float) lTable;
                    _tableColors[position + 1] = (float) aTable;
                    _tableColors[position + 2] = (float) bTable;
                }
            }
        }
    }

    public static void LookupLab(byte r, byte g, byte b, out double l, out double a, out double c)
    {
        // Truncating each halved channel picks the even sample at or below it, e.g. 101 → 50 →
        // level 100 and 255 → 127 → 254.
        int position = ((int) (r/lim2)*lim1 + (int) (g/lim2)*lim3 + (int) (b/lim2))*3;

        l = _tableColors[position];
        a = _tableColors[position + 1];
        c = _tableColors[position + 2];
    }

    public static void InterpolateColor(byte r, byte g, byte b, out double l, out double a, out double c)
    {
        double resR = r/lim2;
        double resG = g/lim2;
        double resB = b/lim2;

        double _r0 = Math.Round(resR);
        double _g0 = Math.Round(resG);
        double _b0 = Math.Round(resB);

        double dev_r = _r0 - resR;
        double dev_g = _g0 - resG;
        double dev_b = _b0 - resB;

        // With lim2 = 2, each halved channel ends in .0 or .5. This branch is therefore taken only
        // when all three inputs are even.
        if ((dev_r >= -0.1 && dev_r <= 0.1) && (dev_g >= -0.1 && dev_g <= 0.1) && (dev_b >= -0.1 && dev_b <= 0.1))
        {
            int position0 = ((byte) _r0*lim1 + (byte) _g0*lim3 + (byte) _b0)*3;

            l = _tableColors[position0];
            a = _tableColors[position0 + 1];
            c = _tableColors[position0 + 2];
        }
        else
        {
            byte tpNear_r = (byte) Math.Floor(resR);
            byte tpNear_g = (byte) Math.Floor(resG);
            byte tpNear_b = (byte) Math.Floor(resB);

            double sumL = 0;
            double sumLa = 0;
            double sumLb = 0;

            // Averages the 2×2×2 cell from each floor index to floor + 1 with equal weights, so
            // even channels are blended with the next sample too.
            for (int i = tpNear_r; i <= tpNear_r + 1; ++i)
            {
                for (int j = tpNear_g; j <= tpNear_g + 1; ++j)
                {
                    for (int k = tpNear_b; k <= tpNear_b + 1; ++k)
                    {
                        // Indices above 127 are clamped, so for 255 both corners are sample 127
                        // and reads stay inside the table.
                        int pos = (Math.Min(i, lim3 - 1)*lim1 + Math.Min(j, lim3 - 1)*lim3 + Math.Min(k, lim3 - 1))*3;

                        sumL += _tableColors[pos];
                        sumLa += _tableColors[pos + 1];
                        sumLb += _tableColors[pos + 2];
                    }
                }
            }

            l = sumL/8;
            a = sumLa/8;
            c = sumLb/8;
        }
    }
}
