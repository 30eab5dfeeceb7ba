/*
 * Car detection that keeps the base box, weight and score, and turns its box into a car
 * description on request.
 */
using System.Windows;

using Gardalor.Analysis;

public class CarObject : DetectedObjectBase
{
    public static DetectedObjectBase Create(int x, int y, int width, int height,
        double probability, int index, double area)
    {
        return new CarObject(x, y, width, height, probability, index, area);
    }

    public CarObject(int x, int y, int width, int height, double probability, int index, double area)
        : base(x, y, width, height, probability, index, area)
    {
    }

    public override Gardalor.Analysis.IMotionObjectDescription CreateDescription(bool tracked)
    {
        // The box becomes a RectTopology; score here is the area value that was passed to the
        // constructor.
        return new Gardalor.Analysis.ObjectIndexing.CarDescription(
            new RectTopology(
            new Rect(X, Y, Width, Height)), tracked,
            this.IsMarked, score);
    }
}
