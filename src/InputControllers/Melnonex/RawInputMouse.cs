/*
 * Declares a RAWMOUSE layout with explicit offsets and an empty IOHubClient subclass for a
 * raw-input mouse.
 */
using MacroscopSDK;
using System;
using System.Runtime.InteropServices;

namespace InputControllers.Melnonex
{
    [StructLayout(LayoutKind.Explicit)]
    struct RAWMOUSE
    {
        [FieldOffset(0)]
        public ushort usFlags;
        /// <summary>
        /// ulButtons shares bytes 4 to 7 with usButtonFlags and usButtonData, so writing one
        /// changes the others.
        /// </summary>
        [FieldOffset(4)]
        public UInt32 ulButtons;
        [FieldOffset(4)]
        public ushort usButtonFlags;
        [FieldOffset(6)]
        public ushort usButtonData;
        [FieldOffset(8)]
        public UInt32 ulRawButtons;
        [FieldOffset(12)]
        public Int32 lLastX;
        [FieldOffset(16)]
        public Int32 lLastY;
        [FieldOffset(20)]
        public UInt32 ulExtraInformation;
    }
    class RawInputMouse:IOHubClient
    {
        
    }
}
