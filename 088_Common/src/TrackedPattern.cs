using System;
using System.Drawing;
using Gardalor.Analysis;

/// <summary>
/// One sighting of an object a search follows (PatternMatcher): its box in shares of the frame, its time and its
/// index.
/// </summary>
internal class TrackedPattern
{
    public RectangleF BestBox { get; set; }

    public DateTime Time { get; set; }

    public MotionObjectIndex Index { get; set; }
}
