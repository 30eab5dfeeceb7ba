using System;
using System.Runtime.InteropServices;
using InputControllers.Melnonex.RawInput;

/// <summary>
/// The RawInputDevice struct represents the information that defines the raw input devices.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct RawInputDevice
{
    /// <summary>
    /// The HID usage page.
    /// </summary>
    internal HidUsagePage UsagePage;

    /// <summary>
    /// The HID usage.
    /// </summary>
    internal HidUsage Usage;

    /// <summary>
    /// The mode of operation for the raw input device.
    /// </summary>
    internal RawInputDeviceFlags Flags;

    /// <summary>
    /// A handle to the target window. If NULL it follows the keyboard focus.
    /// </summary>
    internal IntPtr TargetWindow;
}

/// <summary>
/// Pairs a raw input header with its payload.
/// </summary>
internal struct ValuePair
{
    public RawInputData Key;
    public RAWINPUT Value;
}

/// <summary>
/// Field order and sizes define the layout; reordering would change how the data maps.
/// </summary>
internal struct HidDeviceDescriptor
{
    public ushort VendorId;
    public ushort ProductId;
    private readonly ushort _reserved;
    public ushort VersionNumber;
    public uint InputReportLength;
    public uint OutputReportLength;
}

/// <summary>
/// Fields share bytes through explicit offsets: PackedLowWord and PackedHighWord are the two halves
/// of PackedValue at offset 4.
/// </summary>
[StructLayout(LayoutKind.Explicit)]
internal struct OverlappedValue
{
    [FieldOffset(0)]
    public ushort FirstWord;

    /// <summary>
    /// Writing PackedValue overwrites both 16-bit words at offsets 4 and 6.
    /// </summary>
    [FieldOffset(4)]
    public uint PackedValue;

    [FieldOffset(4)]
    public ushort PackedLowWord;

    [FieldOffset(6)]
    public ushort PackedHighWord;

    [FieldOffset(8)]
    public uint Timestamp;

    [FieldOffset(12)]
    public int SignedA;

    [FieldOffset(16)]
    public int SignedB;

    [FieldOffset(20)]
    public uint Extra;
}
