using System;
using System.Drawing;

/// <summary>
/// One past sighting of a followed object: its box, the time it was seen and its colour index.
/// The track groups keep these in order of time, and TrajectoryMatcher predicts the next box from them.
/// </summary>
public class HistoryFrame
{
    public readonly RectangleF _rmJOLRpqQLRStcDearlePEzqRQR;

    public readonly DateTime _iwl51Qub5KisvxoyadljHr8P64A;

    public readonly AbstractIndex _HHKSlZHgAH7ES6S8tEtxat9Qp0p;

    public HistoryFrame(RectangleF rect, DateTime time, AbstractIndex index)
    {
        _rmJOLRpqQLRStcDearlePEzqRQR = rect;
        _iwl51Qub5KisvxoyadljHr8P64A = time;
        _HHKSlZHgAH7ES6S8tEtxat9Qp0p = index;
    }
}
