/*
 * Single-bit flag values that combine with bitwise OR into a mask; None is zero.
 */
using System;
using Common;

namespace SmokeFireDetector.Server.FireDetectorLogics
{
    [Flags] public enum FireDebugFlag
    {
        None     = 0b00000,
        Colors   = 0b00001,
        Temporal = 0b00010,
        Spatial  = 0b00100,
        Fire     = 0b01000,
        Rect     = 0b10000
    }
}
