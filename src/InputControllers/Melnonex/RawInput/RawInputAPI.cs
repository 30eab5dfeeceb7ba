/*
 * Declares plain data structs with no methods; only PacketLayout fixes explicit byte offsets,
 * which lets some of its fields overlap, while the other structs keep C#'s default sequential
 * layout.
 */
using System;
using System.Runtime.InteropServices;
using static InputControllers.Melnonex.RawInput.RawInput;

namespace InputControllers.Melnonex.RawInput
{
    internal struct RawDeviceInfo
    {
        // DWORD
        public int DeviceIndex;
        //DBT_DEVICEARRIVAL DBT_DEVICEREMOVEPENDING DBT_DEVICEREMOVECOMPLETE DBT_DEVNODES_CHANGED
        public BroadcastDeviceType DeviceType;
        public int Flags;
        public Guid InstanceId;
        public Char Symbol;
    }

    internal struct PacketHeader
    {
        public uint RangeStart;
        public uint RangeEnd;
        public byte Marker;
    }

    [StructLayout(LayoutKind.Explicit)]
    internal struct PacketLayout
    {
        [FieldOffset(0)]
        public UInt16 LowWord;
        /// <summary>
        /// HighValue shares bytes 4–7 with UpperWord and ThirdWord, so writing it overwrites both;
        /// on a little-endian machine UpperWord holds its low 16 bits. Bytes 2–3 belong to no
        /// field.
        /// </summary>
        [FieldOffset(4)]
        public UInt32 HighValue;
        [FieldOffset(4)]
        public UInt16 UpperWord;
        [FieldOffset(6)]
        public UInt16 ThirdWord;
        [FieldOffset(8)]
        public UInt32 LongValue;
        [FieldOffset(12)]
        public Int32 FirstSigned;
        [FieldOffset(16)]
        public Int32 SecondSigned;
        /// <summary>
        /// TailValue ends at byte 24, so the struct spans at least 24 bytes.
        /// </summary>
        [FieldOffset(20)]
        public UInt32 TailValue;
    }

    internal struct HandleAccess
    {
        public IntPtr Handle;
        public UInt32 Rights;
    }

}
