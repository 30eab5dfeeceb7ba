/*
 * Managed mirror of one native plate record, read with Marshal.PtrToStructure. Because the layout
 * is sequential, field order and types must match the native struct exactly, and ReadPlates steps
 * through the native array by this type's marshaled size. The two strings are inline UTF-16
 * buffers of 16 and 20 characters, each including the terminator.
 */
using System.Runtime.InteropServices;

/// <summary>Recognized plate.</summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public class RecognizedPlate
{
    public uint Version;

    public uint Flags;

    public int X;

    public int Y;

    public int Width;

    public int Height;

    public long TimestampTicks;

    public long DurationTicks;

    public long FrameNumber;

    public uint ColorType;

    public uint Reserved1;

    public uint Reserved2;

    public uint Reserved3;

    public double Confidence;

    public uint Reserved4;

    public uint Reserved5;

    public int Angle;

    public double ScaleX;

    public double ScaleY;

    public int Reserved6;

    /// <summary>Plate code.</summary>
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
    public string PlateNumber;

    /// <summary>Страна номерного знака.</summary>
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
    public string PlateCountry;

    public int Reserved7;

    /// <inheritdoc cref="PlateNumber" />
    /// <inheritdoc cref="PlateCountry" />
    public RecognizedPlate()
    {
        // Fills each string to its buffer length. When PtrToStructure creates an instance, these
        // values are replaced by the native data.
        PlateNumber = new string('a', 16);
        PlateCountry = new string('b', 20);
    }
}
