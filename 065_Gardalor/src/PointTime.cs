using System;
using System.Windows;

/// <summary>
/// A point of a trajectory on a plan and the moment the tracked object is there.
/// </summary>
public class PointTime
{
    public Point Point { get; set; }

    public DateTime Time { get; set; }
}
