/*
 * Gives Pelco-D command-byte bit values; the Flags enums let pan, tilt, zoom and focus bits be
 * OR-ed into one byte.
 */
using System;

namespace InputControllers.Microdigital.PelcoD
{
    [Flags]
    internal enum CommandByte1Functions : byte
    {
        /// <summary>
        /// None lets an empty byte read as no function.
        /// </summary>
        None = 0,
        FocusNear = 0x01,
    }

    [Flags]
    internal enum CommandByte2Functions : byte
    {
        Extended = 0x01,
        Right = 0x02, // Pan right
        Left = 0x04, // Pan left
        Up = 0x08, //Tilt up
        Down = 0x10, // Tilt Down
        ZoomIn = 0x20,
        ZoomOut = 0x40,
        FocusFar = 0x80,
    }

    internal enum ExtendedFunctionCode
    {
        PresetOrButton = 0x07
    }
}
