using System;
using System.Runtime.InteropServices;
using InputControllers.Melnonex.RawInput;

/// <summary>
/// All three fields start at offset 0, so they overlay one buffer and only the one matching the
/// device type holds valid data.
/// </summary>
[StructLayout(LayoutKind.Explicit)]
internal struct RAWINPUT
{
    [FieldOffset(0)] internal OverlappedValue Overlapped;
    [FieldOffset(0)] internal HidDeviceDescriptor Descriptor;
    [FieldOffset(0)] internal RAWKEYBOARD Keyboard;
}

/// <summary>
/// Fields are laid out in sequence; reordering them changes how native data maps onto this struct.
/// </summary>
internal struct RawInputData
{
    public uint Type;
    public uint Size;
    public nint DeviceHandle;
    public nint WParam;
}

internal struct RAWINPUTHEADER
{
    public int Size;
    public BroadcastDeviceType DeviceType;
    public int Reserved;
    public Guid ClassGuid;
    public char Name;
}

internal struct RAWKEYBOARD
{
    public uint Flags;
    public uint Message;
    /// <summary>
    /// Only a single byte of the key code is kept.
    /// </summary>
    public byte KeyCode;
}

/// <summary>
/// Dealing with one Device
/// </summary>
internal struct RawInputDeviceEntry
{
    public nint DeviceHandle;
    public uint Type;
}

namespace InputControllers.Melnonex
{
    /// <summary>
    /// Values are raw key codes sent by the camera keyboard, not virtual-key codes.
    /// </summary>
    internal enum MelnonexMoveKey
    {
        Left = 44,
        Up = 66,
        Right = 47,
        Down = 62,
        LeftUp = 60,
        RightUp = 48,
        RightDown = 49,
        LeftDown = 69,
    }

    internal enum MelnonexZoomKey
    {
        ZoomIn = 20,
        ZoomOut = 19,
    }
    internal enum MelnonexFocusKey
    {
        FocusFar = 21,
        FocusNear = 22,
    }

    internal enum MelnonexPtzKeyboardState
    {
        None,
        Move,
        Preset,
        Zoom,
        Focus
    }
}

namespace InputControllers.Melnonex.RawInput
{
    internal enum DeviceNotification
    {
        DEVICE_NOTIFY_WINDOW_HANDLE = 0x00000000,
        DEVICE_NOTIFY_SERVICE_HANDLE = 0x00000001,
        DEVICE_NOTIFY_ALL_INTERFACE_CLASSES = 0x00000004,
    }

    internal enum DataCommand : uint
    {
        /// <summary>
        /// Passed to read either just the header or the full input record.
        /// </summary>
        RID_HEADER = 0x10000005,
        RID_INPUT = 0x10000003
    }
}
