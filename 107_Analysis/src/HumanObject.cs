/*
 * Human detection built from integer coordinates or from a Rect, producing a human description of
 * its box.
 */
using System.Windows;

using Gardalor.Analysis;

public class HumanObject : DetectedObjectBase
{
    public static DetectedObjectBase Create(int x, int y, int width, int height, 
        double probability, int index, double area)
    {
        return new HumanObject(x, y, width, height, probability, index, area);
    }

    public HumanObject(int x, int y, int width, int height, double probability, int index, double area)
        : base(x, y, width, height, probability, index, area)
    {
    }

    /// <summary>
    /// The casts truncate toward zero: Rect(10.7, 5.2, 30.9, 60.5) gives the box (10, 5, 30, 60).
    /// </summary>
    public HumanObject(Rect zone, double probability, int index, double area)
        : base((int)zone.X, (int)zone.Y, (int)zone.Width, (int)zone.Height, probability, index, area)
    {
    }

    public override Gardalor.Analysis.IMotionObjectDescription CreateDescription(bool tracked)
    {
        // The box goes in as a GridCell, together with the tracked flag, the mark flag and score.
        return new Gardalor.Analysis.ObjectIndexing.HumanDescription(
            new GridCell (
            new Rect(X, Y, Width, Height), 0, 0), tracked, this.IsMarked, score);
    }
}
