using System;
using System.Drawing;

/// <summary>
/// One past sighting of a followed object: its box, the time it was seen and its colour index.
/// The track groups keep these in order of time, and TrajectoryMatcher predicts the next box from them.
/// </summary>
public class HistoryFrame
{
    public readonly RectangleF Rect;

    public readonly DateTime Time;

    public readonly AbstractIndex Index;

    public HistoryFrame(RectangleF rect, DateTime time, AbstractIndex index)
    {
        Rect = rect;
        Time = time;
        Index = index;
    }
}
