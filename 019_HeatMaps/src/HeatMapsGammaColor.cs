/*
 * Maps a fraction x in the range 0 to 1 to a byte by interpolating between neighbouring entries of
 * a table whose entries are spread evenly over that range. LinearInterpolator blends the two
 * entries along a straight line. PowerInterpolator places entry i at the point (i / (n - 1))
 * raised to 1 / gamma and interpolates linearly in x raised to gamma.
 */
using System;

class LinearInterpolator : IImageEncoder
{
    public byte Encode(byte[] gammaTable, double x)
    {
        int colorCount = gammaTable.Length;
        if (colorCount < 2) return 0;
        double step = 1.0 / (colorCount - 1);
        // The 0.0001 offset puts a boundary x in the lower segment, so index + 1 stays in range:
        // with 5 entries the step is 0.25, and x = 1.0 gives index 3, using entries 3 and 4.
        int index = (int)((x - 0.0001) / step);
        // Each entry is weighted by the distance from x to the other end of the segment; with 5
        // entries and x = 0.5 the weights are 0 and 1, returning entry 2 exactly.
        return (byte) (gammaTable[index] * ((index + 1) * step  - x) / step + gammaTable[index + 1] * (x - index * step) / step);
    }
}

class PowerInterpolator : IImageEncoder
{
    private double[] _table;
    private readonly double _gammaVal;

    public PowerInterpolator(double gammaVal)
    {
        _gammaVal = gammaVal;
    }

    public byte Encode(byte[] gammaTable, double x)
    {
        int colorCount = gammaTable.Length;
        if (colorCount < 2) return 0;

        // The table is built lazily on the first call, with that call's table length.
        if (_table == null)
        {
            MakeTable(colorCount);
        }
        // A gamma near zero leaves the table unbuilt, and every call then returns 0.
        if (_table == null) return 0;
        int index = 0;
        // Finds the segment containing x; if none matches, the first segment is used.
        for (int i = 0; i < colorCount - 1; i++)
            if (_table[i] <= x && _table[i + 1] >= x)
            {
                index = i;
                break;
            }

        // Since each table point raised to gamma equals i * step, the result matches the table
        // entries at both segment ends; with gamma 2 and 3 entries, x = 0.707 gives x squared of
        // 0.5 and returns entry 1.
        double rb = (gammaTable[index + 1] - gammaTable[index]) / (
            Math.Pow(_table[index + 1], _gammaVal) - Math.Pow(_table[index], _gammaVal));

        return (byte) (((
            Math.Pow(_table[index + 1], _gammaVal) * gammaTable[index] - Math.Pow(_table[index], _gammaVal) * gammaTable[index + 1])
                        / (Math.Pow(_table[index + 1], _gammaVal) - Math.Pow(_table[index], _gammaVal)) + rb * Math.Pow(x, _gammaVal)));
    }
    private void MakeTable(int colorCount)
    {
        if (Math.Abs(_gammaVal - 0.0) < 0.0001) return;

        _table = new double[colorCount];
        double step = 1.0 / (colorCount - 1);
        for (int i = 0; i < colorCount; i++) _table[i] = Math.Pow(step * i, 1 / _gammaVal);
    }
}
