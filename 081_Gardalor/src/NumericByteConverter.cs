using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Содержит вспомогательные функции для работы данными, представленными как последовательностями байт.
/// </summary>
public class NumericByteConverter
{
    #region Constants

    public const int MaxUInt24 = 16777215;

    /// <summary>
    /// This is the widest value ReadOctets accepts, the size of a UInt64.
    /// </summary>
    public const byte MaxOctets = 8;

    #endregion

    #region Static fields

    /// <summary>
    /// bitCountTable holds the number of set bits of each byte value. inverseTable holds each byte
    /// with its bit order reversed.
    /// </summary>
    internal static readonly byte[] bitCountTable;
    internal static readonly byte[] inverseTable;

    #endregion

    #region Constructors

    static NumericByteConverter()
    {
        bitCountTable = new byte[256];
        inverseTable = new byte[256];

        bitCountTable[1] = inverseTable[128] = 1;
        bitCountTable[128] = inverseTable[1] = 128;
        bitCountTable[255] = 8;
        inverseTable[255] = 255;

        // Relies on bitCountTable[i / 2] being filled before i, which holds because i / 2 < i.
        // Entry 255 lies outside the loop and is seeded above. Entry 0 stays zero in both tables.
        for (int i = 2; i < 255; i++)
        {
            var inverse = ComputeInverse((byte)i);
            inverseTable[i] = inverse;
            // Reversal keeps the set-bit count, so the reversed value gets the same count.
            // Example: 6 is 00000110, so its count is 0 + count(3) = 2, and 96 also gets 2.
            bitCountTable[inverse] = bitCountTable[i] = (byte)((i & 1) + bitCountTable[i / 2]);
        }
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Получает трехбайтовое значение, записанное по указанному смещению.
    /// </summary>
    /// <param name="data">Исходный массив данных.</param>
    /// <param name="offset">Смещение значения. Прибавляется к смещению данных в исходном массиве.</param>
    /// <param name="bigEndian">Признак того, следует ли считывать значение как записанное в порядке от старшего байта к младшему.</param>
    /// <returns>Прочитанное значение.</returns>
    public static UInt32 ReadUInt24(
        IEnumerable<byte> data,
        Int32 offset,
        Boolean bigEndian)
    {
        return (UInt32)ReadOctets(data, offset, 3, bigEndian);
    }

    /// <summary>
    /// Only the low two bytes of the value read survive the cast.
    /// </summary>
    public static UInt16 ReadUInt16(
        IEnumerable<Byte> data,
        Int32 offset,
        Boolean bigEndian)
    {
        return (UInt16)ReadOctets(data, offset, 2, bigEndian);
    }

    /// <summary>
    /// 0 and all-ones read the same in either byte order, so they skip the swap. Example:
    /// 0x11223344 becomes 0x44332211.
    /// </summary>
    public static UInt32 SwapUInt32Bytes(UInt32 value)
    {
        if (value == 0 || value == UInt32.MaxValue)
            return value;

        return ReverseUInt32Bytes(ref value);
    }

    /// <summary>
    /// Меняет порядок байт в двухбайтовом целочисленном значении.
    /// </summary>
    /// <param name="value">Исходное значение.</param>
    /// <returns>Преобразованное значение.</returns>
    public static UInt16 SwapUInt16Bytes(UInt16 value)
    {
        if (value == 0 || value == UInt16.MaxValue)
            return value;

        return ReverseUInt16Bytes(ref value);
    }

    /// <summary>
    /// Записывает указанные данные в массив, начиная с определенного места.
    /// </summary>
    /// <param name="array">Массив для добавления данных.</param>
    /// <param name="startBlock">Смещение в массиве.</param>
    /// <param name="bigEndian">Флаг, указывающий BigEndian (старшее слово - I) формат сохраняемых данных.</param>
    /// <param name="dataToStore">Данные для сохранения.</param>
    public static void WriteInt16(Byte[] array, Int32 startBlock, Boolean bigEndian, Int16 dataToStore)
    {
        // Sign extension does not touch the two bytes that are written.
        WriteOctets(array, startBlock, 2, (long)dataToStore, bigEndian);
    }

    /// <summary>
    /// Going through short keeps the bit pattern, so 0xFFFF is written as FF FF.
    /// </summary>
    public static void WriteInt16(Byte[] array, Int32 startBlock, Boolean bigEndian, UInt16 dataToStore)
    {
        WriteOctets(array, startBlock, 2, (long)(short)dataToStore, bigEndian);
    }

    /// <summary>
    /// Записывает указанные данные в массив, начиная с определенного места.
    /// </summary>
    /// <param name="array">Массив для добавления данных.</param>
    /// <param name="startBlock">Смещение в массиве.</param>
    /// <param name="bigEndian">Флаг, указывающий BigEndian (старшее слово - I) формат сохраняемых данных.</param>
    /// <param name="dataToStore">Данные для сохранения.</param>
    public static void WriteInt24(byte[] array, int startBlock, bool bigEndian, UInt32 dataToStore)
    {
        // Only the low three bytes are written, so anything above MaxUInt24 loses its top byte.
        WriteOctets(array, startBlock, 3, (long)(int)dataToStore, bigEndian);
    }

    /// <summary>
    /// Записывает указанные данные в массив, начиная с определенного места.
    /// </summary>
    /// <param name="array">Массив для добавления данных.</param>
    /// <param name="startBlock">Смещение в массиве.</param>
    /// <param name="bigEndian">Флаг, указывающий BigEndian (старшее слово - I) формат сохраняемых данных.</param>
    /// <param name="dataToStore">Данные для сохранения.</param>
    public static void WriteInt24(byte[] array, int startBlock, bool bigEndian, Int32 dataToStore)
    {
        WriteOctets(array, startBlock, 3, (long)dataToStore, bigEndian);
    }

    /// <summary>
    /// Записывает указанные данные в массив, начиная с определенного места.
    /// </summary>
    /// <param name="array">Массив для добавления данных.</param>
    /// <param name="startBlock">Смещение в массиве.</param>
    /// <param name="size">Размер записываемых данных.</param>
    /// <param name="dataToStore">Данные для сохранения.</param>
    /// <param name="bigEndian">Флаг, указывающий BigEndian (старшее слово - I) формат сохраняемых данных.</param>
    public static void WriteOctets(byte[] array, int startBlock, int size, UInt64 dataToStore, Boolean bigEndian)
    {
        if (bigEndian)
            WriteOctetsBigEndian(array, startBlock, size, dataToStore);
        else
            WriteOctetsLittleEndian(array, startBlock, size, dataToStore);
    }

    /// <summary>
    /// The least significant byte goes to startBlock + size - 1. Example: 0x1234 with size 2 gives
    /// 12 34. A null array or zero size writes nothing.
    /// </summary>
    public static void WriteOctetsBigEndian(byte[] array, Int32 startBlock, Int32 size, UInt64 dataToStore)
    {
        if (array == null || size == 0)
        {
            return;
        }

        while (size > 0)
        {
            array[startBlock + --size] = (byte)(dataToStore & 0xFF);
            dataToStore = dataToStore >> 8;
        }
    }

    /// <summary>
    /// Negative values are written as their two's-complement bytes.
    /// </summary>
    public static void WriteOctets(byte[] array, int startBlock, int size, Int64 dataToStore, Boolean bigEndian)
    {
        WriteOctets(array, startBlock, size, (ulong)dataToStore, bigEndian);
    }

    /// <summary>
    /// Записывает указанные данные в массив, начиная с определенного места.
    /// </summary>
    /// <param name="array">Массив для добавления данных.</param>
    /// <param name="startBlock">Смещение в массиве.</param>
    /// <param name="size">Размер записываемых данных.</param>
    /// <param name="dataToStore">Данные для сохранения.</param>
    public static void WriteOctetsLittleEndian(byte[] array, int startBlock, int size, ulong dataToStore)
    {
        if (array == null || size == 0)
        {
            return;
        }

        while (size-- > 0)
        {
            array[startBlock++] = (byte)(dataToStore & 0xFF);
            dataToStore = dataToStore >> 8;
        }
    }

    /// <summary>
    /// value is passed by reference but is not modified.
    /// </summary>
    public static UInt32 ReverseUInt32Bytes(ref UInt32 value)
    {
        return ((value & 0x000000FF) << 24) |
               ((value & 0x0000FF00) << 8) |
               ((value & 0x00FF0000) >> 8) |
               ((value & 0xFF000000) >> 24);
    }

    public static UInt16 ReverseUInt16Bytes(ref UInt16 value)
    {
        return (UInt16)(((value & 0x00FF) << 8) | (value >> 8 & 0x00FF));
    }

    /// <summary>
    /// Меняет порядок бит в байте на обратный.
    /// </summary>
    /// <param name="value">Исходное значение.</param>
    /// <returns>Преобразованное значение.</returns>
    public static byte ComputeInverse(ref byte value)
    {
        // A 64-bit multiply, mask and second multiply reverse the eight bits without a loop,
        // leaving them in bits 32 to 39. Example: 0x06 gives 0x60.
        return (byte)((value * 0x80200802UL & 0x0884422110UL) * 0x0101010101UL >> 32);
    }

    public static byte ComputeInverse(byte value)
    {
        return ComputeInverse(ref value);
    }

    /// <summary>
    /// Depends on the table built in the static constructor.
    /// </summary>
    public static byte LookupInverse(ref byte value)
    {
        return inverseTable[value];
    }

    public static byte LookupInverse(byte value)
    {
        return LookupInverse(ref value);
    }

    /// <summary>
    /// Получает значение, записанное в указанном участке памяти.
    /// </summary>
    /// <param name="data">Исходные данные.</param>
    /// <param name="offset">Смещение данных.</param>
    /// <param name="length">Длина данных.</param>
    /// <param name="bigEndian">Признак формата данных — старшим словом наперед (True) или младшим словом наперед (False).</param>
    /// <returns>Прочитанные данные.</returns>
    public static long ReadOctets(
        IEnumerable<byte> data,
        int offset,
        int length,
        bool bigEndian)
    {
        if (length == 0)
            throw new ArgumentException("Must be at least 1.", "length");

        if (length > MaxOctets)
            throw new NotSupportedException("Only sizes up to 8 octets are supported.");

        // If fewer than length bytes follow offset, the read is shorter instead of failing. If no
        // bytes follow, First throws.
        var dataToProcess = data.Skip(offset).Take(length);

        // With one byte and bigEndian set, the result is that byte with its bit order reversed,
        // not the byte itself.
        if (length == 1)
            return bigEndian
                ? LookupInverse(dataToProcess.First())
                : dataToProcess.First();

        // From here on, the first element is always the least significant byte.
        if (bigEndian)
            dataToProcess = dataToProcess.Reverse();

        var byteArray = dataToProcess as byte[] ?? dataToProcess.ToArray();

        // Byte k adds b × 256^k. Example: big-endian 12 34 reverses to 34 12, giving 0x34 + 0x12 ×
        // 0x100 = 0x1234.
        ulong value = byteArray.First();
        ulong multiplier = 0x100;

        foreach (var b in byteArray.Skip(1))
        {
            // Zero bytes add nothing, but the multiplier still moves on, so later bytes keep their
            // place.
            if (b > 0)
                value = value | b * multiplier;
            multiplier <<= 8;
        }

        // An eight-byte value with its top bit set comes back negative.
        return (long)value;
    }

    #endregion
}
