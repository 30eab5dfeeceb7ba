/*
 * Pairs a System.Windows point with a time, the element type of GetTimedPoints.
 */
using System;
using System.Windows;

public struct TimedPoint
{
    internal Point Position;
    internal DateTime Time;
}
