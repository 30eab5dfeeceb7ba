/// <summary>
/// Immutable record of one motion region. MotionRegionSet fills Index with 0 to 2, Kind with one
/// bit, Reserved with 7 bits, and X, Y, Width and Height with 10 bits each.
/// </summary>
public class MotionRegion5
{
    public readonly int Index;
    public readonly int Kind;
    public readonly int Reserved;
    public readonly int X;
    public readonly int Y;
    public readonly int Width;
    public readonly int Height;

    public MotionRegion5(int index, int kind, int reserved, int x, int y, int width, int height)
    {
        Index = index;
        Kind = kind;
        Reserved = reserved;
        X = x;
        Y = y;
        Width = width;
        Height = height;
    }
}
