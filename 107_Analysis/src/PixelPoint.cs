/// <summary>
/// A pixel's column (X) and row (Y) in the image.
/// </summary>
public struct PixelPoint
{
    public int X;
    public int Y;

    public PixelPoint(int x, int y)
    {
        X = x;
        Y = y;
    }
}
