using System.Windows;

/// <summary>
/// Object topology of a plain moving object: the rectangle of its moving pixels, clustered as one region.
/// </summary>
public class MotionTopology : ObjectTopology
{
    public MotionTopology(Rect bounds)
        : base(bounds)
    {
    }
}
