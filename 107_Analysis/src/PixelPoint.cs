/// <summary>
/// A pixel's column (X) and row (Y) in the image.
/// </summary>
public struct PixelPoint
{
    public int X;
    public int Y;

    // The column and row under the names the cluster code reads them by.
    public int Column { get { return X; } }
    public int Row { get { return Y; } }
    public int x { get { return X; } }
    public int y { get { return Y; } }

    public PixelPoint(int x, int y)
    {
        X = x;
        Y = y;
    }
}
