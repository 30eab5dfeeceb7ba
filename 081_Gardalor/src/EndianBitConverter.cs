using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Reads and writes integers of one to eight bytes at an offset. With flipByteOrder set, writes and
/// multi-byte reads are big-endian (most significant byte first); otherwise they are little-endian.
/// </summary>
public class EndianBitConverter
{
    // these exist to avoid having overflows when converting and manipulating raw unsigned integer values
    public const int Max24BitValue = (1 << 24) - 1; // int.MaxValue >> 7
    /// <summary>
    /// After the static constructor runs, entry i holds the number of set bits in i. For example,
    /// 0x07 gives 3 and 0xFF gives 8.
    /// </summary>
    internal static readonly byte[] BitCountTable = new byte[256];
    /// <summary>
    /// Entry i holds i with its eight bits in reverse order. For example, 0x01 maps to 0x80 and
    /// 0x03 maps to 0xC0.
    /// </summary>
    internal static readonly byte[] GaloisTable = new byte[256];

    /// <summary>Specifies the maximum size, in bytes, of any primitive value that can be encoded or decoded.</summary>
    public const byte BitsPerByte = sizeof(ulong);
    static EndianBitConverter()
    {
        BitCountTable[1] = GaloisTable[128] = 1; // 1000 0000		1 
        BitCountTable[128] = GaloisTable[1] = 128; // 0000 0001		128 

        // The loop stops at 254, so entry 255 is set here; 8 is the bit count of 0xFF.
        BitCountTable[255] = BitsPerByte;
        GaloisTable[255] = 255;
        // The order must ascend because the count for i is built from the count for i >> 1, which
        // is always filled earlier. Writing the same count at the reversed index holds because
        // reversing bits keeps their number. The loop rewrites every BitCountTable entry from 1 to
        // 254.
        for (int i = 2; i < 255; i++)
        {
            var reversed = TransformByte((byte)i);
            GaloisTable[i] = reversed;
            BitCountTable[reversed] = BitCountTable[i] = (byte)((i & 1) + BitCountTable[i >> 1]);
        }
    }
    #region Values
    /// <summary>Gets the unsigned value encoded in three bytes at the specified location.</summary>
    /// <param name="value">The array of octets that encodes the value.</param>
    /// <param name="startIndex">The zero-based index in value at which encoding starts.</param>
    /// <param name="flipByteOrder">If set to <c>true</c>, the byte order is flipped prior to decoding.</param>
    /// <returns>The value encoded at the specified location in value.</returns>
    public static uint ReadUInt32(IEnumerable<byte> value, int startIndex, bool flipByteOrder)
    {
        // Decodes exactly three bytes, so the result is at most 0xFFFFFF (16777215). Bytes 01 02
        // 03 give 0x030201, or 0x010203 with flipByteOrder.
        return (uint)ReadBytesAsLong(value, startIndex, 3, flipByteOrder);
    }

    /// <summary>Gets the unsigned 16-bit value encoded at the specified location in value.</summary>
    /// <param name="value">The array of octets that encodes the value.</param>
    /// <param name="startIndex">The zero-based index in value at which encoding starts.</param>
    /// <param name="flipByteOrder">If set to <c>true</c>, the byte order is flipped prior to decoding.</param>
    /// <returns>The value encoded at the specified location in value.</returns>
    public static ushort ReadUInt16(IEnumerable<byte> value, int startIndex, bool flipByteOrder)
    {
        return (ushort)ReadBytesAsLong(value, startIndex, sizeof(ushort), flipByteOrder);
    }

    /// <summary>Converts the order of an unsigned 32-bit value (reverses its endian).</summary>
    /// <param name="value">The value to convert the order of.</param>
    /// <returns>The value of value flipped.</returns>
    public static uint SwapByteOrder32(uint value)
    {
        if (value == 0 || value == uint.MaxValue)
            return value;

        return ReverseBytes32(ref value);
    }

    /// <summary>Converts the order of an unsigned 16-bit value (reverses its endian).</summary>
    /// <param name="value">The value to convert the order of.</param>
    /// <returns>The value of value flipped.</returns>
    public static ushort SwapByteOrder16(ushort value)
    {
        if (value == 0 || value == ushort.MaxValue)
            return value;

        return ReverseBytes16(ref value);
    }

    /// <summary>Sets the signed 16-bit value at the specified location in value.</summary>
    /// <param name="value">The array of octets that the value must be encoded into.</param>
    /// <param name="startIndex">The zero-based index in value at which encoding starts.</param>
    /// <param name="flipByteOrder">If set to <c>true</c>, the byte order is flipped prior to encoding.</param>
    /// <param name="integer">The value to write.</param>
    public static void WriteInt16(byte[] value, int startIndex, bool flipByteOrder, short integer)
    {
        WriteBytes(value, startIndex, sizeof(ushort), integer, flipByteOrder);
    }

    /// <summary>Sets the unsigned 16-bit value at the specified location in value.</summary>
    /// <param name="value">The array of octets that the value must be encoded into.</param>
    /// <param name="startIndex">The zero-based index in value at which encoding starts.</param>
    /// <param name="flipByteOrder">If set to <c>true</c>, the byte order is flipped prior to encoding.</param>
    /// <param name="integer">The value to write.</param>
    public static void WriteInt16(byte[] value, int startIndex, bool flipByteOrder, ushort integer)
    {
        // The cast keeps the same 16 bits. Only two bytes are written, so the sign extension never
        // reaches the output, and 0xFFFF writes FF FF.
        WriteBytes(value, startIndex, sizeof(ushort), (short)integer, flipByteOrder);
    }

    /// <summary>Sets the unsigned 32-bit value as three bytes at the specified location in value.</summary>
    /// <param name="value">The array of octets that the value must be encoded into.</param>
    /// <param name="startIndex">The zero-based index in value at which encoding starts.</param>
    /// <param name="flipByteOrder">If set to <c>true</c>, the byte order is flipped prior to encoding.</param>
    /// <param name="integer">The value to write.</param>
    public static void WriteInt32(byte[] value, int startIndex, bool flipByteOrder, uint integer)
    {
        // Only the low three bytes are written and the top byte is dropped, so 0x12345678 writes
        // 34 56 78 with flipByteOrder.
        WriteBytes(value, startIndex, 3, (int)integer, flipByteOrder);
    }

    /// <summary>Sets the signed 32-bit value as three bytes at the specified location in value.</summary>
    /// <param name="value">The array of octets that the value must be encoded into.</param>
    /// <param name="startIndex">The zero-based index in value at which encoding starts.</param>
    /// <param name="flipByteOrder">If set to <c>true</c>, the byte order is flipped prior to encoding.</param>
    /// <param name="integer">The value to write.</param>
    public static void WriteInt32(byte[] value, int startIndex, bool flipByteOrder, int integer)
    {
        WriteBytes(value, startIndex, 3, (int)integer, flipByteOrder);
    }

    /// <summary>Sets the unsigned 64-bit value at the specified location in value.</summary>
    /// <param name="value">The array of octets that the value must be encoded into.</param>
    /// <param name="startIndex">The zero-based index in value at which encoding starts.</param>
    /// <param name="size">The size in bytes of the integer to encode.</param>
    /// <param name="integer">The value to write.</param>
    /// <param name="flipByteOrder">If set to <c>true</c>, the byte order is flipped prior to encoding.</param>
    public static void WriteBytes(byte[] value, int startIndex, int size, ulong integer, bool flipByteOrder)
    {
        if (flipByteOrder)
        {
            WriteBigEndian(value, startIndex, size, integer);
            return;
        }

        WriteLittleEndian(value, startIndex, size, integer);
    }

    /// <summary>Sets an unsigned integer value at the specified location in a byte array.</summary>
    /// <param name="value">The byte array that the value must be encoded into.</param>
    /// <param name="startIndex">The zero-based index in value at which encoding starts.</param>
    /// <param name="size">The size in bytes of the integer to encode.</param>
    /// <param name="integer">The value to write.</param>
    public static void WriteBigEndian(byte[] value, int startIndex, int size, ulong integer)
    {
        // A null array or a zero size writes nothing, and a negative size also exits the loop at
        // once. Bits above size * 8 are dropped.
        if (value == null || size == 0)
            return;

        // Filling backwards from the last position puts the least significant byte at startIndex +
        // size - 1, so 0x0102 with size 2 writes 01 02.
        while ((size = size - 1) >= 0)
        {
            value[startIndex + size] = (byte)(integer & 0xFF);
            integer >>= 8;
        }
    }

    /// <summary>Sets an unsigned integer value at the specified location in a byte array.</summary>
    /// <param name="value">The byte array that the value must be encoded into.</param>
    /// <param name="startIndex">The zero-based index in value at which encoding starts.</param>
    /// <param name="size">The size in bytes of the integer to encode.</param>
    /// <param name="integer">The value to write.</param>
    /// <param name="flipByteOrder">If set to <c>true</c>, the byte order is flipped prior to encoding.</param>
    public static void WriteBytes(byte[] value, int startIndex, int size, long integer, bool flipByteOrder)
    {
        WriteBytes(value, startIndex, size, (ulong)integer, flipByteOrder);
    }

    /// <summary>Sets an unsigned integer value at the specified location in a byte array.</summary>
    /// <param name="value">The byte array that the value must be encoded into.</param>
    /// <param name="startIndex">The zero-based index in value at which encoding starts.</param>
    /// <param name="size">The size in bytes of the integer to encode.</param>
    /// <param name="integer">The value to write.</param>
    public static void WriteLittleEndian(byte[] value, int startIndex, int size, ulong integer)
    {
        if (value == null || size == 0)
            return;

        while (size-- > 0)
        {
            value[startIndex++] = (byte)(integer & 0xFF);
            integer >>= 8;
        }
    }
    #endregion
    #region Bits
    /// <summary>Flips the endianess of the bits of a 32-bit unsigned integer.</summary>
    public static uint ReverseBytes32(ref uint value)
    {
        return (value & 0xff) << 24
               | (value & 0xff00) << 8
               | (value & 0xff0000) >> 8
               | (value & 0xff000000) >> 24;
    }

    /// <summary>Flips the endianess of the bits of a 16-bit unsigned integer.</summary>
    public static ushort ReverseBytes16(ref ushort value)
    {
        return (ushort)(((value & 0xFF) << 8) | ((value >> 8) & 0xFF));
    }

    /// <summary>Flips the endianess of the bits of the specified byte value.</summary>
    /// <param name="value">The byte value to flip the endianess of the bits in.</param>
    /// <returns>The value of value flipped.</returns>
    public static byte TransformByte(ref byte value)
    {
        // The first multiply spreads copies of the byte across a 64-bit word. The mask keeps one
        // bit from each copy, and the second multiply gathers those bits into bits 32 to 39 in
        // reverse order. Example: 0x01 gives 0x80.
        return (byte)(((value * 0x80200802ul) & 0x884422110ul) * 0x101010101ul >> 32);
    }

    /// <summary>Flips the endianess of the bits of the specified byte value.</summary>
    /// <param name="value">The byte value to flip the endianess of the bits in.</param>
    /// <returns>The value of value flipped.</returns>
    public static byte TransformByte(byte value)
    {
        return TransformByte(ref value);
    }

    /// <summary>Flips the endianess of the bits of the specified byte value using <see cref="GaloisTable"/>.</summary>
    /// <param name="value">The byte value to flip the endianess of the bits in.</param>
    /// <returns>The value of value flipped.</returns>
    public static byte LookupGaloisTable(ref byte value)
    {
        return GaloisTable[value];
    }

    /// <summary>Flips the endianess of the bits of the specified byte value using <see cref="GaloisTable"/>.</summary>
    /// <param name="value">The byte value to flip the endianess of the bits in.</param>
    /// <returns>The value of value flipped.</returns>
    public static byte LookupGaloisTable(byte value)
    {
        return LookupGaloisTable(ref value);
    }
    #endregion
    #region Internal
    ///<summary>Decodes the specified bytes into an integer or long accordingly to <paramref name="size"/>.</summary>
    public static long ReadBytesAsLong(IEnumerable<byte> value, int startIndex, int size, bool flipByteOrder)
    {
        // A negative size takes no bytes, and First then throws InvalidOperationException, as it
        // also does when startIndex is past the end. If fewer than size bytes remain, only those
        // are decoded.
        if (size == 0)
            throw new ArgumentException("Must be at least 1.", "size");

        if (size > sizeof(ulong))
            throw new NotSupportedException(string.Format("Only sizes up to {0} octets are supported.", sizeof(ulong)));

        IEnumerable<byte> bytes = value.Skip(startIndex).Take(size);
        // For a single byte, flipByteOrder reverses the bit order instead, so 0x01 reads as 0x80.
        if (size == 1)
            return flipByteOrder ? LookupGaloisTable(bytes.First()) : bytes.First();

        // Unflipped, the first byte is least significant: 01 02 reads as 0x0201, and flipped it
        // reads as 0x0102.
        if (flipByteOrder)
            bytes = bytes.Reverse();

        byte[] byteArray = bytes as byte[] ?? bytes.ToArray();
        ulong result = byteArray.First();

        // The multiplier is 256 raised to the byte's position; after the eighth byte the shift
        // wraps to zero, but no byte follows it.
        ulong multiplier = 256;
        foreach (var current in byteArray.Skip(1))
        {
            if (current > 0)
                result |= current * multiplier;

            // using shl is faster than doing '* 256' each time (value = length of the byte array)
            multiplier <<= 8;
        }

        // Eight-byte values with the top bit set come back negative; shorter reads never do.
        return (long)result;
    }
    #endregion
}
