using System;

namespace Gardalor.InputControllers
{
    /// <summary>An input device's axes, each its own bit (the devices' spellings of one axis are aliases).</summary>
    [Flags]
    public enum InputControllerAxis
    {
        /// <summary>Left/right (pan).</summary>
        X = 1,
        AxisX = X,
        XAxis = X,
        /// <summary>Up/down (tilt).</summary>
        Y = 2,
        AxisY = Y,
        YAxis = Y,
        /// <summary>The stick's twist or third axis.</summary>
        Z = 4,
        AxisZ = Z,
        ZAxis = Z,
        /// <summary>The rotation about X; a jog dial's step wheel reports under it.</summary>
        R = 8,
        AxisR = R,
        DialRotation = R,
        /// <summary>A jog dial's shuttle ring.</summary>
        Rx = 16,
        DialWheel = Rx,
        /// <summary>The rotation about Y.</summary>
        AxisU = 32,
        /// <summary>The rotation about Z.</summary>
        AxisV = 64,
        RZ = 128,
        Zoom = 256,
        Focus = 512,
        Archive = 1024,
        CamSwitch = 2048,
        ObjectZoom = 4096,
        Stream = 8192,
    }

    /// <summary>The direction of an axis an action is bound to.</summary>
    public enum AxisValueSign
    {
        Positive = 1,
        POSITIVE_AXIS = Positive,
        Max = Positive,
        Negative = 2,
        NEGATIVE_AXIS = Negative,
        Min = Negative,
    }

    /// <summary>The direction a hat switch (point of view) is pressed to.</summary>
    public enum PointOfView
    {
        Up,
        Down,
        Left,
        Right,
    }
}
