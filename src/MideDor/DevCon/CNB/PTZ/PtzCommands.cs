/*
 * Hex PTZ command codes: the eight moves are odd values from 0x41 to 0x4F, zoom is 0x35 and 0x37,
 * focus is 0x39 and 0x3B, plus home, preset and auto focus codes.
 */
namespace MideDor.DevCon.CNB.PTZ
{
    internal enum PtzCommands
    {
        MoveUp = 0x41,
        MoveDown = 0x43,
        MoveLeft = 0x45,
        MoveRight = 0x47,
        MoveUpRight = 0x4b,
        MoveUpLeft = 0x49,
        MoveDownRight = 0x4f,
        MoveDownLeft = 0x4d,
        MoveHome = 0x2c,
        GoToPreset = 0x2b,
        ZoomWide = 0x35,
        ZoomTele = 0x37,
        FocusNear = 0x39,
        FocusFar = 0x3B,
        AutoFocus = 0x22
    }
}
