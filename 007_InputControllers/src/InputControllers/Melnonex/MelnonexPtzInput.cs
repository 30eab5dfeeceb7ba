/*
 * Declares constants and fixed memory layouts, with no behavior. The structs give Win32-style
 * shapes for raw input records, keyboard payloads and device-interface broadcasts. The enums give
 * key codes for moves, zoom and focus, a set of keyboard modes, the digit keys kept apart from
 * ordinary buttons, and Win32 command and notification flags.
 */
using System;
using System.Runtime.InteropServices;
using InputControllers.Melnonex.RawInput;
using static InputControllers.Melnonex.RawInput.RawInput;

[StructLayout(LayoutKind.Explicit)]
internal struct RAWINPUT
{
    /// <summary>
    /// All three fields start at offset 0, so they are overlapping views of the same bytes; only
    /// the view that matches the record's kind holds meaningful values.
    /// </summary>
    [FieldOffset(0)] internal OverlappedValue Overlapped;
    [FieldOffset(0)] internal HidDeviceDescriptor Descriptor;
    [FieldOffset(0)] internal RAWKEYBOARD Keyboard;
}

internal struct RawInputData
{
    /// <summary>
    /// The order matches the Win32 RAWINPUTHEADER: type, size in bytes, device handle, wParam. nint
    /// keeps both handles pointer-sized in 32- and 64-bit processes.
    /// </summary>
    public uint Type;
    public uint Size;
    public nint Device;
    public nint WParam;
}

internal struct DEV_BROADCAST_DEVICEINTERFACE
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
    public byte KeyCode;
}

/// <summary>
/// Dealing with one Device
/// </summary>
internal struct RawInputDeviceEntry
{
    public nint Device;
    public uint Type;
}

namespace InputControllers.Melnonex
{
    /// <summary>
    /// Unlike ReservedMelnonexKey, these values are plain integers with no tie to another enum, so
    /// they must be kept right by hand.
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

    /// <summary>
    /// None is 0, so a zero-initialized state means no mode.
    /// </summary>
    internal enum MelnonexPtzKeyboardState
    {
        None,
        Move,
        Preset,
        Zoom,
        Focus
    }

    /// <summary>
    /// The keys the keyboard's modes read (a move's speed D0 to D8, a preset's digits on the number pad); other keys
    /// are passed on as buttons.
    /// </summary>
    internal enum ReservedMelnonexKey
    {
        /// <summary>
        /// Each member equals its WPF Key value, so a Key can be cast to this enum and back without
        /// a lookup table.
        /// </summary>
        D0 = System.Windows.Input.Key.D0, D1 = System.Windows.Input.Key.D1, D2 = System.Windows.Input.Key.D2,
        D3 = System.Windows.Input.Key.D3, D4 = System.Windows.Input.Key.D4, D5 = System.Windows.Input.Key.D5,
        D6 = System.Windows.Input.Key.D6, D7 = System.Windows.Input.Key.D7, D8 = System.Windows.Input.Key.D8,
        NumPad0 = System.Windows.Input.Key.NumPad0, NumPad1 = System.Windows.Input.Key.NumPad1,
        NumPad2 = System.Windows.Input.Key.NumPad2, NumPad3 = System.Windows.Input.Key.NumPad3,
        NumPad4 = System.Windows.Input.Key.NumPad4, NumPad5 = System.Windows.Input.Key.NumPad5,
        NumPad6 = System.Windows.Input.Key.NumPad6, NumPad7 = System.Windows.Input.Key.NumPad7,
        NumPad8 = System.Windows.Input.Key.NumPad8, NumPad9 = System.Windows.Input.Key.NumPad9,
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
        /// These are GetRawInputData commands: RID_HEADER copies only the header, and RID_INPUT
        /// copies the whole record.
        /// </summary>
        RID_HEADER = 0x10000005,
        RID_INPUT = 0x10000003
    }
}
