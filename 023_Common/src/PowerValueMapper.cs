/*
 * Maps a relative value to a palette byte along a power curve with exponent _num. The breakpoint
 * table holds (i*step)^(1/_num), so raising a breakpoint to _num restores evenly spaced values.
 * Within a segment, the output is linear in relativeValue^_num between the two palette entries. An
 * exponent near zero never builds the table, so the result is 0.
 */
using System;

internal class PowerValueMapper : IByteScaler
{
    private double[] _relativeTable;

    private readonly double _num;

    public PowerValueMapper(double num)
    {
        _num = num;
    }

    #region Implementation of IByteScaler

    public byte GetHeatColor(byte[] palette, double relativeValue)
    {
        int length = palette.Length;
        if (length < 2)
            return 0;

        // The table is built from the palette's length and reused while that length stays the same.
        if (_relativeTable == null || _relativeTable.Length != length)
            CreateTable(length);
        if (_relativeTable == null)
            return 0;

        // If no segment contains the value, as happens outside 0 to 1, the first segment is used.
        int index = 0;
        for (int i = 0; i < length - 1; i++)
        {
            if (_relativeTable[i] <= relativeValue && _relativeTable[i + 1] >= relativeValue)
            {
                index = i;
                break;
            }
        }

        double coef = (palette[index + 1] - palette[index]) /
                      (Math.Pow(_relativeTable[index + 1], _num) - Math.Pow(_relativeTable[index], _num));

        // This is the intercept plus the slope, so each breakpoint returns its own palette entry.
        // For _num 2 and three entries the table is 0, 0.707, 1, and 0.5 gives palette[0] plus
        // half the difference to palette[1].
        return
            (byte)
                ((Math.Pow(_relativeTable[index + 1], _num) * palette[index] -
                  Math.Pow(_relativeTable[index], _num) * palette[index + 1])
                 /
                 (Math.Pow(_relativeTable[index + 1], _num) - Math.Pow(_relativeTable[index], _num)) +
                 coef * Math.Pow(relativeValue, _num));
    }

    #endregion

    private void CreateTable(int num)
    {
        if (Math.Abs(_num - 0.0) < 0.0001)
            return;
        _relativeTable = new double[num];
        double step = 1.0 / (num - 1);
        for (int i = 0; i < num; i++)
        {
            _relativeTable[i] = Math.Pow(step * i, 1.0 / _num);
        }
    }
}
