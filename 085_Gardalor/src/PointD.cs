/// <summary>
/// A pair of doubles: a thinning rule's archive depth, minimum (X) to maximum (Y) in days. Archive.2.cs declares the
/// same struct with its serialization members; this copy holds only what the thinning plan uses, while that file
/// cannot be built.
/// </summary>
public struct PointD
{
    public readonly double X;
    public readonly double Y;

    public PointD(double x, double y)
    {
        X = x;
        Y = y;
    }

    public static PointD NoneCoords = new PointD(0, 0);
}
