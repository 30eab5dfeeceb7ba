using System;
using System.Linq;
using System.Text;

/// <summary>
/// Заголовок пакета данных
/// </summary>
public abstract class RtpPacketBase
{
    /// <summary>
    /// Объект определения флагов пакета
    /// </summary>
    public byte Version, Padding, EntryCount, PayloadType;
    /// <summary>
    /// Длинна пакета в словах
    /// </summary>
    public int Length;
    /// <summary>
    /// Конструктор заголовка пакета
    /// </summary>
    /// <param name="bData">Массив данных</param>
    /// <param name="nStart">Стартовая позиция определения пакета</param>
    /// <param name="len">Длинна пакета</param>
    public RtpPacketBase(byte[] bData, int nStart, int len)
    {
        Version = (byte)(bData[nStart] >> 6);
        Padding = (byte)((bData[nStart] & 0x20) >> 5);
        EntryCount = (byte)(bData[nStart] & 0x1f);

        PayloadType = bData[nStart + 1];

        Length = bData[nStart + 2] << 8 | bData[nStart + 3];
    }

    /// <summary>
    /// Длинна заголовка
    /// </summary>
    public static int HeaderSize = 4;

    /// <summary>
    /// Запись заголовка пакета в буфер
    /// </summary>
    /// <param name="buffer">Буфер пакета</param>
    /// <param name="payloadType">Тип пакета</param>
    /// <param name="lengthInWords">Длинна пакета в словах</param>
    protected static void WriteHeader(byte[] buffer, byte payloadType, int lengthInWords)
    {
        const byte version = 2;
        const byte padding = 0;
        const byte count = 1;

        buffer[0] = (byte)(version << 6 | padding << 5 | count & 0x1f);
        buffer[1] = payloadType;
        buffer[2] = (byte)((lengthInWords & 0xff00) >> 8);
        buffer[3] = (byte)(lengthInWords & 0xff);
    }

    /// <summary>
    /// Запись 32-битного значения в буфер (старший байт первым)
    /// </summary>
    /// <param name="buffer">Буфер пакета</param>
    /// <param name="offset">Позиция записи</param>
    /// <param name="value">Значение</param>
    protected static void WriteUInt32(byte[] buffer, int offset, uint value)
    {
        buffer[offset] = (byte)(value >> 24);
        buffer[offset + 1] = (byte)((value & 0xff0000u) >> 16);
        buffer[offset + 2] = (byte)((value & 0xff00u) >> 8);
        buffer[offset + 3] = (byte)(value & 0xffu);
    }
}

/// <summary>
/// Синхронизация потока
/// </summary>
public class SampleTablePacket : RtpPacketBase
{
    /// <summary>
    /// Идентификатор источника
    /// </summary>
    public int Identifier;
    /// <summary>
    /// Позиция в потоке
    /// </summary>
    public long Position;
    /// <summary>
    /// Базовое время
    /// </summary>
    public int BaseTime;
    /// <summary>
    /// Количество пакетов
    /// </summary>
    public int PacketCount;
    /// <summary>
    /// Флаги
    /// </summary>
    public int Flags;
    /// <summary>
    /// Массив данных типа SampleEntry 
    /// </summary>
    public SampleEntry[] Entries;

    /// <summary>
    /// Конструктор синхронизации потока 
    /// </summary>
    /// <param name="b">Массив данных</param>
    /// <param name="n">Стартовая позиция определения пакета</param>
    /// <param name="len">Длинна пакета</param>
    public SampleTablePacket(byte[] b, int n, int len) :
        base(b, n, len)
    {
        PayloadType = 0xC8;
        Identifier = b[n + 4] << 24 | b[n + 5] << 16 | b[n + 6] << 8 | b[n + 7];

        Entries = new SampleEntry[EntryCount];
    }
};

/// <summary>
/// Отчет о получении потока
/// </summary>
public class IndexTablePacket : RtpPacketBase
{
    /// <summary>
    /// Идентификатор источника
    /// </summary>
    public int Identifier;
    /// <summary>
    /// Массив данных получаемых пакетом
    /// </summary>
    public SampleEntry[] Entries;

    /// <summary>
    /// Конструктор отчета о получении потока
    /// </summary>
    /// <param name="b">Массив данных</param>
    /// <param name="n">Стартовая позиция определения пакета</param>
    /// <param name="len">Длинна пакета</param>
    public IndexTablePacket(byte[] b, int n, int len) :
        base(b, n, len)
    {
        PayloadType = IndexPayloadType;
        Identifier = b[n + 4] << 24 | b[n + 5] << 16 | b[n + 6] << 8 | b[n + 7];

        Entries = new SampleEntry[EntryCount];

        int nStart = n + 8;
        for (int i = 0; i < EntryCount; i++)
        {
            Entries[i] = new SampleEntry(b, nStart);
            nStart += 24;
        }
    }

    /// <summary>
    /// Формирование пакета отчета с одной записью
    /// </summary>
    /// <returns>Массив данных пакета</returns>
    public static byte[] BuildTimingPacket(uint identifier, uint time, byte flags, int size, uint index, uint offset, uint duration, uint sampleCount)
    {
        const int lengthInWords = 7;

        byte[] packet = new byte[lengthInWords * 4 + 4];
        WriteHeader(packet, IndexPayloadType, lengthInWords);

        WriteUInt32(packet, 4, identifier);
        WriteUInt32(packet, 8, time);

        packet[12] = flags;
        packet[13] = (byte)((size & 0xff0000) >> 16);
        packet[14] = (byte)((size & 0xff00) >> 8);
        packet[15] = (byte)(size & 0xff);

        WriteUInt32(packet, 16, index);
        WriteUInt32(packet, 20, offset);
        WriteUInt32(packet, 24, duration);
        WriteUInt32(packet, 28, sampleCount);

        return packet;
    }

    /// <summary>
    /// Тип пакета отчета
    /// </summary>
    public static byte IndexPayloadType = 0xC9;
}

/// <summary>
/// Запись данных синхронизации
/// </summary>
public class SampleEntry
{
    /// <summary>
    /// Объект синхронизации идентификаторов пакета
    /// </summary>
    public int Time;
    /// <summary>
    /// Объект статуса пакета
    /// </summary>
    public byte Flags;
    /// <summary>
    /// Объект параметров выполнения пакета
    /// </summary>
    public int Size;
    /// <summary>
    /// Объект проверки последовательности пакета
    /// </summary>
    public int Index;
    /// <summary>
    /// Объект проверки скорости пакета
    /// </summary>
    public int Offset;
    /// <summary>
    /// Объект проверки активности пакета
    /// </summary>
    public int Duration;
    /// <summary>
    /// Объект контроля задержки 
    /// </summary>
    public int SampleCount;
    /// <summary>
    /// Конструктор записи данных синхронизации
    /// </summary>
    /// <param name="b">Массив данных</param>
    /// <param name="n">Стартовая позиция определения записи</param>
    public SampleEntry(byte[] b, int n)
    {
        Time = b[n + 0] << 24 | b[n + 1] << 16 | b[n + 2] << 8 | b[n + 3];
        Flags = b[n + 4];
        Size = b[n + 5] << 16 | b[n + 6] << 8 | b[n + 7];
        Index = b[n + 10] << 8 | b[n + 11];
        Offset = b[n + 12] << 24 | b[n + 13] << 16 | b[n + 14] << 8 | b[n + 15];
        Duration = b[n + 16] << 24 | b[n + 17] << 16 | b[n + 18] << 8 | b[n + 19];
        SampleCount = b[n + 20] << 24 | b[n + 21] << 16 | b[n + 22] << 8 | b[n + 23];
    }
}

/// <summary>
/// Именованная запись данных
/// </summary>
public class NamedDataRecord
{
    /// <summary>
    /// Идентификатор записи
    /// </summary>
    public int Identifier;
    /// <summary>
    /// Вид записи
    /// </summary>
    public byte Kind;
    /// <summary>
    /// Объект определения размера строки
    /// </summary>
    public byte NameLength;
    /// <summary>
    /// Строка сообщения
    /// </summary>
    public string Name;
    /// <summary>
    /// Конструктор именованной записи данных
    /// </summary>
    /// <param name="b">Массив данных</param>
    /// <param name="n">Стартовая позиция определения записи</param>
    public NamedDataRecord(byte[] b, int n)
    {
        Identifier = b[n] << 24 | b[n + 1] << 16 | b[n + 2] << 8 | b[n + 3];

        Kind = b[n + 4];

        NameLength = b[n + 5];

        Name = Encoding.UTF8.GetString(b, n + 6, NameLength);
    }
}

/// <summary>
/// Пакет данных определяющих передаваемые настройки
/// </summary>
public class MetadataPacket2 : RtpPacketBase
{
    /// <summary>
    /// Объект хранения информации о сессии
    /// </summary>
    public NamedDataRecord Metadata;
    /// <summary>
    /// Конструктор пакета хранения информации о сессии
    /// </summary>
    /// <param name="b">Массив данных</param>
    /// <param name="nStart">Стартовая позиция определения пакета</param>
    /// <param name="len">Длинна пакета</param>
    public MetadataPacket2(byte[] b, int nStart, int len) :
        base(b, nStart, len)
    {
        PayloadType = MetadataPayloadType;
    }

    /// <summary>
    /// Формирование пакета с именованной записью
    /// </summary>
    /// <param name="identifier">Идентификатор источника</param>
    /// <param name="kind">Вид записи</param>
    /// <param name="nameLength">Длинна строки</param>
    /// <param name="name">Строка сообщения</param>
    /// <returns>Массив данных пакета</returns>
    public static byte[] BuildMetadataPacket(uint identifier, byte kind, byte nameLength, string name)
    {
        const int lengthInWords = 4;

        byte[] packet = new byte[lengthInWords * 4 + 4];
        WriteHeader(packet, MetadataPayloadType, lengthInWords);

        WriteUInt32(packet, 4, identifier);
        packet[8] = kind;
        packet[9] = nameLength;

        byte[] nameBytes = Encoding.UTF8.GetBytes(name.ToCharArray(), 0, name.Length);
        int count = Math.Min(Math.Min((int)nameLength, nameBytes.Length), packet.Length - 10);
        for (int i = 0; i < count; i++)
            packet[10 + i] = nameBytes[i];

        return packet;
    }

    /// <summary>
    /// Тип пакета с именованной записью
    /// </summary>
    public static byte MetadataPayloadType = 0xCA;
};
