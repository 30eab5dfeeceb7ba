/// <summary>
/// Interpolates linearly between adjacent palette bytes. The 0.0001 shift keeps 1.0 in the last
/// segment, and a palette with fewer than two entries yields 0.
/// </summary>
internal class LinearValueMapper : IByteScaler
{
    #region Implementation of IByteScaler

    public byte GetHeatColor(byte[] palette, double relativeValue)
    {
        int num = palette.Length;
        if (num < 2)
            return 0;
        double step = 1.0 / (num - 1);
        int index = (int)((relativeValue - 0.0001) / step);
        return (byte)(palette[index] * ((index + 1) * step - relativeValue) / step +
                                   palette[index + 1] * (relativeValue - index * step) / step);
    }

    #endregion
}
