/// <summary>The brightness (luma) of a colour pixel, as the tampering detectors make their grey pictures.</summary>
internal static class Luma
{
    /// <summary>The ITU-R BT.601 luma of the red, green and blue values (0 to 255); the last argument adds to it.</summary>
    public static int FromRgb(byte red, byte green, byte blue, int offset)
    {
        return (299 * red + 587 * green + 114 * blue + 500) / 1000 + offset;
    }
}
