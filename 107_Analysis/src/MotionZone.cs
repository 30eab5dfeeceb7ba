using System.Drawing;
using Gardalor.Analysis;

// ReSharper disable once CheckNamespace
public struct MotionZone
{
    /// <summary>
    /// Motion map with its size and the rectangle it covers.
    /// </summary>
    public MotionMap Map;
    public int Width;
    public int Height;
    public Rectangle Bounds;
}
