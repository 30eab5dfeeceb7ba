using System.Windows;

using Gardalor.Analysis;

public class HeadObject : DetectedObjectBase
{
    public static DetectedObjectBase Create(int x, int y, int width, int height,
        double probability, int index, double area)
    {
        return new HeadObject(x, y, width, height, probability, index, area);
    }

    public HeadObject(int x, int y, int width, int height, double probability, int index, double area)
        : base(x, y, width, height, probability, index, area)
    {
    }

    /// <summary>
    /// The box goes to the description as an ObjectTopology, together with the tracked flag, the
    /// mark flag and score.
    /// </summary>
    public override Gardalor.Analysis.IMotionObjectDescription CreateDescription(bool tracked)
    {
        return new Gardalor.Analysis.ObjectIndexing.HeadDescription(
            new ObjectTopology (
            new Rect(X, Y, Width, Height)), tracked,
            this.IsMarked, score);
    }
}
