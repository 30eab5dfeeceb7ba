/*
 * Numeric PTZ command codes: 1 to 8 for pan and tilt directions, 11 and 12 for focus, 13 and 14
 * for zoom.
 */
namespace MideDor.DevCon.BcSee.PTZ
{
    internal enum PtzCommand
    {
        Up = 1,
        Down = 2,
        Left = 3,
        Right = 4,
        DownLeft = 5,
        UpLeft = 6,
        UpRight = 7,
        DownRight = 8,
        FocusNear = 11,
        FocusFar = 12,
        ZoomIn = 13,
        ZoomOut = 14
    }   
}
