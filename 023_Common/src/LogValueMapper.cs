/*
 * Picks a palette byte by linear interpolation, but on a log scale. Values are scaled by 1000,
 * floored at 1, then their log10 is divided by 3, so 0.1 becomes about 0.667 and anything at or
 * below 0.001 becomes 0.
 */
using System;

public class LogValueMapper : IByteScaler
{
    const double Ratio = 1000.0;

    #region Implementation of IByteScaler

    public byte GetHeatColor(byte[] palette, double relativeValue)
    {
        double value = relativeValue * Ratio;
        if (value < 1)
            value = 1;

        double logValue = Math.Log10(value) /
                          Math.Log10(Ratio);

        int num = palette.Length;
        if (num < 2)
            return 0;

        double step = 1.0 / (num - 1);
        int index = (int)((logValue - 0.0001) / step);
        return (byte)(palette[index] * ((index + 1) * step - logValue) / step +
                                   palette[index + 1] * (logValue - index * step) / step);
    }

    #endregion
}
