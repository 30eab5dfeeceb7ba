using System;

namespace Gardalor.IpDevices.PTZ
{
    /// <summary>
    /// The directions a PTZ camera moves in; bit flags, the first four as Basic.Device.Ptz.PtzMoveDirection.
    /// </summary>
    [Flags]
    public enum PanTiltDirection
    {
        None = 0,
        Left = 0x1,
        Right = 0x2,
        Up = 0x4,
        Down = 0x8,
        UpLeft = 0x10,
        UpRight = 0x20,
        DownLeft = 0x40,
        DownRight = 0x80,
        All = 0xFF
    }
}
