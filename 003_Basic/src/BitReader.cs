/*
 * BitReader walks a byte window most-significant bit first, keeping one bit cursor that every read
 * advances, and builds multi-bit values and Exp-Golomb codes out of single-bit reads. Each byte
 * index is first passed through the BitSource, which may remap it before the buffer is touched.
 * Any read past Count bytes gives -1, and the composite reads pass that -1 up unchanged. Buffer,
 * Offset and Count must be set, by constructor or property, before reading.
 */
using System;

// Вспомогательный класс с помощью которого мы получаем доступ к битам в массиве
public class BitReader
{
    private const int byteSize = 8;

    private int _bitPosition;
    private int _bitOffset;     // смещение начала буфера к искомым byte-данным
    private byte[] _data;       // буфер
    private int _count;         // ожидаемое количество данных

    private readonly BitSource _bitSource;

    public int Offset
    {
        get { return _bitOffset; }
        set { _bitOffset = value; }
    }

    public byte[] Buffer
    {
        get { return _data; }
        set { _data = value; }
    }

    public int Count
    {
        get { return _count; }
        set { _count = value; }
    }

    public int BitPosition
    {
        get { return _bitPosition; }
        set { _bitPosition = value; }
    }

    public BitReader(BitSource bitSource)
    {
        _bitSource = bitSource;
    }
    
    public BitReader(byte[] data, int bitOffset, int count , BitSource bitSource)
    {
        Buffer = data;
        _bitOffset = bitOffset;
        Count = count;
        _bitSource = bitSource;
    }

    public int ReadBit() // читает 1 бит
    {
        int bytePosition = _bitPosition / byteSize;

        // Count limits the unmapped index, relative to Offset; remapping happens only after this
        // check.
        if (bytePosition >= Count) return -1;

        // нормализация
        bytePosition = _bitSource.ReadBit(this, bytePosition);
        
        // Bit 0 of each byte is its top bit: cursor 10 reads byte 1 shifted right by 5.
        int bitPositionOffset = byteSize - 1 - _bitPosition % byteSize;
        int bit = (Buffer[Offset + bytePosition] >> bitPositionOffset) & 1;

        _bitPosition++;

        return bit;
    }

    public int ReadBits(int count) // читает несколько бит
    {
        int bits = 0; // результат
        for (; count > 0;  count--)
        {
            bits = bits << 1;
            int n = ReadBit();
            if (n == -1) return n;
            bits = bits | n;
        }
        return bits;
    }

    public int ReadByte() // читает 1 байт (последоватотельные 8 бит)
    {
        return ReadBits(byteSize);
    }

    public int ReadUnsignedExpGolomb()
    {
        int leadingZeroBits = 0;

        for (; leadingZeroBits < 31; leadingZeroBits++)
        {
            int n = ReadBit();
            if (n == -1) return n;
            if (n != 0) break;
        }

        if (leadingZeroBits > 0 )
        {
            long code = ReadBits(leadingZeroBits);
            if (code == -1) return -1;
            // Example: 00111 has two leading zeros, then reads 11 = 3, giving (1 << 2) - 1 + 3 =
            // 6.
            return (int)((1 << leadingZeroBits) - 1 + code);
        }
        return 0;
    }

    public int ReadSignedExpGolomb()
    {
        int bits = ReadUnsignedExpGolomb();
        if (bits == -1) return bits;
        // Odd codes become positive, even ones negative: 1 gives 1, 2 gives -1, 3 gives 2, 4 gives
        // -2.
        int factor = ((bits & 1) << 1) - 1;
        bits = (( bits >> 1) + (bits & 1)) * factor;
        return bits;
    }

    public uint ReadUInt32Bits(int offset)
    {
        return (uint)ReadBits(offset);
    }

    public void AlignToByte() // переходит к началу следующего байта
    {
        BitPosition = ((BitPosition / byteSize) * byteSize) + byteSize;
    }

    public bool IsByteAligned()
    {
        return (BitPosition % (byteSize) == 0);
    }
}
