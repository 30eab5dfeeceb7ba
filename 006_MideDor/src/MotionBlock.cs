/// <summary>
/// Описание области движения
/// </summary>
public class MotionBlock
{
    /// <summary>
    /// MotionRegionMapper turns a block into a rectangle only when Kind and Subtype are both 1.
    /// </summary>
    public readonly byte Kind;
    public readonly byte Subtype;
    public readonly byte Flags;
    /// <summary>
    /// Coordinates are divided by the mapper's scale factors, so X 320 with a divider of 2 becomes
    /// 160.
    /// </summary>
    public readonly int X;
    public readonly int Y;
    public readonly int Width;
    public readonly int Height;

    public MotionBlock(byte kind, byte subtype, byte flags, int x, int y, int width, int height)
    {
        Kind = kind;
        Subtype = subtype;
        Flags = flags;
        X = x;
        Y = y;
        Width = width;
        Height = height;
    }
}
