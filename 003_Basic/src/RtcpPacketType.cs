/*
 * Abstract byte-order converter that turns primitives, floats, doubles and decimals into bytes and
 * back. Every value is widened to a long and passed to the abstract FromBytes/ToBytes pair that
 * each subclass implements for its byte order. Reads go through LongFromBytes, which bounds-checks
 * and then narrows the result. Writes go through CheckByteValue, which checks that the target has
 * room. Floats and doubles travel as their raw bit patterns, and the static LittleEndian and
 * BigEndian properties expose shared instances of the two subclasses.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Gardalor;
using Basic.Data;
using Basic.Utils.Endianess;

public abstract class RtcpPacketType
{
    /// <summary>
    /// Overlays an int and a float at the same offset, so a float's bit pattern can be read as an
    /// int and back without unsafe code.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    private struct Int32SingleUnion
    {
        internal Int32SingleUnion(int value)
        {
            // A struct constructor must assign every field; the float is written first so that the
            // int written second leaves its own bits in the shared storage.
            _floatValue = 0.0f;
            _intValue = value;
        }

        internal Int32SingleUnion(float value)
        {
            _intValue  = 0;
            _floatValue = value;
        }

        [FieldOffset(0)]
        private int  _intValue;
        [FieldOffset(0)]
        private float _floatValue;

        internal int  IntValue   {
            get
            {
                return _intValue;
            }
        }

        internal float FloatValue {
            get
            {
                return _floatValue;
            }
        }
    }


    public static LittleEndianReader LittleEndian {
        get { return _littleEndian; }
    }

    public static NalLengthReader BigEndian {
        get { return _bigEndian; }
    }

    public long DoubleToInt64Bits(double a)
    {
        return BitConverter.DoubleToInt64Bits(a);
    }

    public double Int64BitsToDouble(long a) {
        return BitConverter.Int64BitsToDouble(a);
    }


    public int FloatToInt32Bits(float a) {
        var tmp = new Int32SingleUnion(a);
        return tmp.IntValue;
    }

    public float Int32BitsToFloat(int a) {
        var tmp = new Int32SingleUnion(a);
        return tmp.FloatValue;
    }

    public bool GetBoolFromBytes(byte[] value, int startIndex) {
        CheckByteArrayWithStartIndex(value, startIndex, 1);
        // Bool goes through BitConverter on a single byte, so byte order does not matter; any
        // nonzero byte reads as true.
        return BitConverter.ToBoolean(value, startIndex); ;
    }

    public char GetCharFromBytes(byte[] value, int startIndex) {
        // A char is read as two bytes in this instance's order and truncated to 16 bits.
        return (char) LongFromBytes(value, startIndex, 2);
    }

    public double GetDoubleFromBytes(byte[] value, int startIndex) {
        return Int64BitsToDouble(LongFromBytes(value, startIndex, 8));
    }

    public float GetFloatFromBytes(byte[] value, int startIndex) {
        // A float is read as a four-byte int in this instance's order, and those bits are then
        // reinterpreted as a float.
        return Int32BitsToFloat(GetInt32FromBytes(value, startIndex));
    }

    public short GetInt16FromBytes(byte[] value, int startIndex) {
        // The narrowing cast restores the sign: bytes FF FF give 65535 as a long, which becomes -1
        // as a short.
        return (short) LongFromBytes(value, startIndex, 2);
    }

    public int GetInt32FromBytes(byte[] value, int startIndex) {
        return (int) LongFromBytes(value, startIndex, 4);
    }

    public long GetInt64FromBytes(byte[] value, int startIndex) {
        return LongFromBytes(value, startIndex, 8);
    }

    public ushort GetUInt16FromBytes(byte[] value, int startIndex) {
        return (ushort) LongFromBytes(value, startIndex, 2);
    }

    public ushort GetUInt16FromBytes(IReferencedBytes bytesRef, int startIndex)
    {
        // startIndex is relative to the referenced slice, so the slice's Offset is added before
        // reading from its underlying buffer.
        return GetUInt16FromBytes(bytesRef.Buffer, bytesRef.Offset + startIndex);
    }

    public uint GetUInt32FromBytes(byte[] value, int startIndex) {
        return (uint) LongFromBytes(value, startIndex, 4);
    }
    // The names the header readers (WavHeader, the device frame headers) call these by.
    public ushort ReadUInt16(byte[] value, int startIndex) { return GetUInt16FromBytes(value, startIndex); }
    public uint ReadUInt32(byte[] value, int startIndex) { return GetUInt32FromBytes(value, startIndex); }

    public uint GetUInt32FromBytes(IReferencedBytes bytesRef, int startIndex)
    {
        return GetUInt32FromBytes(bytesRef.Buffer, bytesRef.Offset + startIndex);
    }


    public ulong GetUInt64FromBytes(byte[] value, int startIndex) {
        return (ulong) LongFromBytes(value, startIndex, 8);
    }

    private static void CheckByteArrayWithStartIndex(byte[] value, int startIndex, int bytesRequired) {
        if (value == null) {
            throw new ArgumentNullException("value");
        }

        // The check needs bytesRequired bytes from startIndex. For example, a 4-byte array read as
        // 4 bytes accepts only startIndex 0, and 1 throws.
        if ((startIndex < 0) || (startIndex > (value.Length - bytesRequired))) {
            throw new ArgumentOutOfRangeException("startIndex");
        }
    }

    /// <summary>
    /// Every typed reader funnels through here, so the bounds check always runs before the subclass
    /// reads.
    /// </summary>
    private long LongFromBytes(byte[] value, int startIndex, int bytesRequired) {
        CheckByteArrayWithStartIndex(value, startIndex, bytesRequired);
        return FromBytes(value, startIndex, bytesRequired);
    }

    /// <summary>
    /// These produce hyphen-separated hex pairs such as "01-AB", regardless of this instance's byte
    /// order.
    /// </summary>
    public static string ToString(byte[] value) {
        return BitConverter.ToString(value);
    }

    public static string ToString(byte[] value, int startIndex) {
        return BitConverter.ToString(value, startIndex);
    }

    public static string ToString(byte[] value, int startIndex, int length) {
        return BitConverter.ToString(value, startIndex, length);
    }

    public decimal GetDecimalFromBytes(byte[] buf, int offset)
    {
        // Rebuilds a decimal from four 32-bit ints in the layout decimal.GetBits returns. Each int
        // is read with this byte order, so 16 bytes from offset are consumed.
        var temp = new int[4];

        for (int i = 0; i < 4; i++ )
        {
            temp[i] = GetInt32FromBytes(buf, offset + i * 4);
        }

        return new decimal(temp);
    }

    public byte[] GetBytes(decimal value)
    {
        var result = new byte[16];
        int[] bits = decimal.GetBits(value);
        for (int i = 0; i < 4; i++)
        {
            // Each of the four GetBits ints is written as four bytes at i * 4, mirroring the
            // layout GetDecimalFromBytes reads.
            ToBytes(bits[i], 4, result, i * 4);
        }
        return result;
    }

    /// <summary>
    /// This calls ToBytes directly rather than CheckByteValue, so buf must hold 16 bytes from
    /// offset.
    /// </summary>
    public void GetBytes(decimal value, byte[] buf, int offset)
    {
        int[] bits = decimal.GetBits(value);
        for (int i = 0; i < 4; i++)
        {
            ToBytes(bits[i], 4, buf, i * 4 + offset);
        }
    }

    private byte[] GetBytes(long value, int bytesRequired) {
        var buffer = new byte[bytesRequired];
        CheckByteValue(value, bytesRequired, buffer, 0);
        return buffer;
    }

    /// <summary>
    /// Takes a slice of bytesRequired bytes from the memory manager and writes the value at that
    /// slice's Offset within its shared buffer.
    /// </summary>
    private IReferencedBytes GetBytesRef(long value, int bytesRequired, IBytesMemoryManager memoryManager)
    {
        var buffer = memoryManager.CreateReferencedBytes(bytesRequired);
        CheckByteValue(value, bytesRequired, buffer.Buffer, buffer.Offset);

        return buffer;
    }



    public byte[] GetBytes(bool value) {
        // Bool is encoded by BitConverter as a single byte, so byte order does not apply.
        return BitConverter.GetBytes(value);
    }

    public byte[] GetBytes(char value) {
        return GetBytes(value, 2);
    }

    public IReferencedBytes GetBytesRef(char value, IBytesMemoryManager memoryManager)
    {
        return GetBytesRef(value, 2, memoryManager);
    }

    public byte[] GetBytes(double value) {
        return GetBytes(DoubleToInt64Bits(value), 8);
    }

    public IReferencedBytes GetBytesRef(double value, IBytesMemoryManager memoryManager)
    {
        return GetBytesRef(DoubleToInt64Bits(value), 8, memoryManager);
    }

    public byte[] GetBytes(short value) {
        return GetBytes(value, 2);
    }

    public IReferencedBytes GetBytesRef(short value, IBytesMemoryManager memoryManager)
    {
        return GetBytesRef(value, 2, memoryManager);
    }

    public byte[] GetBytes(int value)
    {
        return GetBytes(value, 4);
    }

    public IReferencedBytes GetBytesRef(int value, IBytesMemoryManager memoryManager)
    {
        return GetBytesRef(value, 4, memoryManager);
    }

    public byte[] GetBytes(long value)
    {
        return GetBytes(value, 8);
    }

    public IReferencedBytes GetBytesRef(long value, IBytesMemoryManager memoryManager)
    {
        return GetBytesRef(value, 8, memoryManager);
    }

    public byte[] GetBytes(float value) {
        return GetBytes(FloatToInt32Bits(value), 4);
    }

    public IReferencedBytes GetBytesRef(float value, IBytesMemoryManager memoryManager)
    {
        return GetBytesRef(FloatToInt32Bits(value), 4, memoryManager);
    }

    public byte[] GetBytes(ushort value) {
        return GetBytes(value, 2);
    }

    public IReferencedBytes GetBytesRef(ushort value, IBytesMemoryManager memoryManager)
    {
        return GetBytesRef(value, 2, memoryManager);
    }

    public byte[] GetBytes(uint value) {
        return GetBytes(value, 4);
    }

    public IReferencedBytes GetBytesRef(uint value, IBytesMemoryManager memoryManager)
    {
        return GetBytesRef(value, 4, memoryManager);
    }

    public byte[] GetBytes(ulong value) {
        // The cast keeps the 64-bit pattern unchanged, so values above long.MaxValue still produce
        // their exact eight bytes.
        return GetBytes((long) value, 8);
    }

    public IReferencedBytes GetBytesRef(ulong value, IBytesMemoryManager memoryManager)
    {
        return GetBytesRef((long) value, 8, memoryManager);
    }

    private void CheckByteValue(long value, int bytesRequired, byte[] buffer, int startIndex) {
        if (buffer == null) {
            throw new ArgumentNullException("buffer", "Byte array must not be null");
        }

        // startIndex + bytesRequired must not exceed the length. For example, writing 4 bytes at
        // index 5 of an 8-byte buffer needs 9 and throws.
        if (buffer.Length < (startIndex + bytesRequired)) {
            throw new ArgumentOutOfRangeException("Buffer not big enough for value");
        }

        ToBytes(value, bytesRequired, buffer, startIndex);
    }

    public void GetBytes(bool value, byte[] buf, int offset)
    {
        // A bool is written as one byte holding 1 or 0.
        CheckByteValue(value ? 1 : 0, 1, buf, offset);
    }

    public void GetBytes(char value, byte[] buf, int offset)
    {
        CheckByteValue(value, 2, buf, offset);
    }

    public void GetBytes(double value, byte[] buf, int offset)
    {
        CheckByteValue(DoubleToInt64Bits(value), 8, buf, offset);
    }

    public void GetBytes(short value, byte[] buf, int offset)
    {
        CheckByteValue(value, 2, buf, offset);
    }

    public void GetBytes(int value, byte[] buf, int offset)
    {
        CheckByteValue(value, 4, buf, offset);
    }

    public void GetBytes(long value, byte[] buf, int offset)
    {
        CheckByteValue(value, 8, buf, offset);
    }

    public void GetBytes(float value, byte[] buf, int offset)
    {
        CheckByteValue(FloatToInt32Bits(value), 4, buf, offset);
    }

    public void GetBytes(ushort value, byte[] buf, int offset)
    {
        CheckByteValue(value, 2, buf, offset);
    }

    public void GetBytes(uint value, byte[] buf, int offset)
    {
        CheckByteValue(value, 4, buf, offset);
    }

    public void GetBytes(ulong value, byte[] buf, int offset)
    {
        CheckByteValue((long) value, 8, buf, offset);
    }

    protected RtcpPacketType() {
    }

    public abstract bool IsLittleEndian();
    public abstract Endianness Endianness { get; }

    protected abstract long FromBytes(byte[] buffer, int startIndex, int bytesRequired);
    protected abstract void ToBytes(long value, int bytesRequired, byte[] buffer, int startIndex);


    /// <summary>
    /// These are the single shared instances returned by the LittleEndian and BigEndian properties.
    /// </summary>
    private static readonly LittleEndianReader _littleEndian = new LittleEndianReader();
    private static readonly NalLengthReader _bigEndian = new NalLengthReader();
}
