/// <summary>
/// Holds byte masks that keep all eight, the low six or the low five bits, and integer constants
/// for the indexes zero through seven.
/// </summary>
public static class InputConstants
{
    public const byte AllBitsMask = 255;
    public const byte SixBitMask = 63;
    public const byte FiveBitMask = 31;
    public const int MaxIndex = 7;
    public const int Index0 = 0;
    public const int Index1 = 1;
    public const int Index2 = 2;
    public const int Index3 = 3;
    public const int Index4 = 4;
    public const int Index5 = 5;
    public const int Index6 = 6;
}
