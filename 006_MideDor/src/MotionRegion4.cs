/*
 * An immutable rectangle from two corners, with width and height fixed at construction;
 * MotionDetector2 divides camera coordinates by the static 320 by 240 reference size.
 */
using System;

public class MotionRegion4
{
    public readonly Double Left;
    public readonly Double Top;
    public readonly Double Right;
    public readonly Double Bottom;
    public readonly Double Width;
    public readonly Double Height;

    public MotionRegion4
        (Double x1
        , Double y1
        , Double x2
        , Double y2)
    {

        Left = x1;
        Top = y1;
        Right = x2;
        Bottom = y2;
        Width = Right - Left;
        Height = Bottom - Top;
    }
    public static Double ReferenceWidth = 320f;
    public static Double ReferenceHeight = 240f;
}
