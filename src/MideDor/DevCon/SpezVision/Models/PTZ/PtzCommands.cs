/*
 * Internal hex codes for PTZ commands, paired with a separate move-or-stop action code.
 */
namespace MideDor.DevCon.SpezVision.Models.PTZ
{
    internal enum PtzCommands
    {
        MoveUp = 0x15,
        MoveDown = 0x16,
        MoveLeft = 0x17,
        MoveRight = 0x18,

        Fake = 0x14,

        GoToPreset = 0x2A,

        ZoomOut = 0x0B,
        ZoomIn = 0x0C,
        FocusNear = 0x0D,
        FocusFar = 0x0E
    }


    internal enum PtzActions
    {
        Move = 0x01,
        /// <summary>
        /// Zero, so a default PtzActions value is Stop.
        /// </summary>
        Stop = 0x00
    }
}
