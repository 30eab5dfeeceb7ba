/*
 * Value type pairing one timestamp with a list of rectangles.
 */
using System;
using System.Collections.Generic;
using System.Windows;

public struct TimedRegions {
    public System.DateTime Timestamp;
    public System.Collections.Generic.List<System.Windows.Rect> Regions;
}
