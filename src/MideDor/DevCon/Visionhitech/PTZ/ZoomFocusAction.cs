/*
 * Internal zoom and focus action codes, numbered consecutively in hex from 0xD to 0x10.
 */
namespace MideDor.DevCon.Visionhitech.PTZ
{        
    /// <summary>
    /// Zoom/focus action
    /// </summary>
    internal enum ZoomFocusAction
    {
        ZoomIn = 0xD,
        ZoomOut = 0xE,
        FocusNear = 0xF,
        FocusFar = 0x10
    }
}
