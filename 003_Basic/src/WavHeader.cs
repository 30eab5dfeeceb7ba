using System;
using System.Text;
using System.IO;
using Basic.Parsing.ContentLevel.Wav;

/// <summary>
/// Класс для формирования Wave-заголовка
/// </summary>
public class WavHeader
{
	/// <summary>
	/// The fixed size of a canonical header: RIFF descriptor 12 bytes, fmt block 24 bytes, data
	/// block start 8 bytes.
	/// </summary>
	public const int HeaderSize = 44;

    private const int FieldSize = 4;

    private const string WaveFormatId = "WAVE";
    private const string RiffChunkId = "RIFF";

    // http://ru.wikipedia.org/wiki/WAV

    private string _chunkId;

    /// <summary>
    /// ASCII-текст, что фрагмент является WAV-форматом: ChunkID - должно быть "RIFF"
    /// </summary>
    public string ChunkId { get { return _chunkId; } 
        private set { _chunkId = value; } }

    private UInt32 _chunkSize;

    /// <summary>
    /// Размер остальной части файла: 36 + размер блока данных
    /// </summary>
    public UInt32 ChunkSize { get { return _chunkSize; }
        private set { _chunkSize = value; } }

    private string _format;

    /// <summary>
    /// ASCII-текст, что фрагмент является WAV-форматом: WAVE
    /// </summary>
    public string Format { get { return _format; }
        private set { _format = value; } }

    private string _subchunkId;
    /// <summary>
    /// ASCII-текст 
    /// </summary>
    public string SubchunkId { get { return _subchunkId; }
        private set { _subchunkId = value; } }

    private UInt32 _subchunkSize;
    /// <summary>
    /// Размер данных (размер выделенной памяти для этого блока данных) - должен быть равен 16
    /// </summary>
    public UInt32 SubchunkSize { get { return _subchunkSize; }
        private set { _subchunkSize = value; } }

    private UInt16 _audioFormat;
    /// <summary>
    /// Формат (компрессия) звукового потока - обычно - без компрессии, 16-битный
    /// </summary>
    public UInt16 AudioFormat { get { return _audioFormat; }
        private set { _audioFormat = value; } }

    private UInt16 _channelCount;

    /// <summary>
    /// Число каналов, 1 или 2  - стерео
    /// </summary>
    public UInt16 ChannelCount { get { return _channelCount; }
        private set { _channelCount = value; } }

    private UInt32 _sampleRate;

    /// <summary>
    /// Число отсчетов в секунду - частота семплирования - 44100 Гц
    /// </summary>
    public UInt32 SampleRate { get { return _sampleRate; }
        private set { _sampleRate = value; } }

    private UInt32 _byteRate;

    /// <summary>
    /// Среднее число байт в секунду - для потоковой передачи звука - (44.1k * 16 * 2)/8
    /// </summary>
    public UInt32 ByteRate { get { return _byteRate; }
        private set { _byteRate = value; } }

    private UInt16 _blockAlign;

    /// <summary>
    /// Число байт на один отсчет всех каналов
    /// </summary>
    public UInt16 BlockAlign { get { return _blockAlign; }
        private set { _blockAlign = value; } }

    private UInt16 _bitsPerSample;

    /// <summary>
    /// Бит на семпл - 16
    /// </summary>
    public UInt16 BitsPerSample { get { return _bitsPerSample; }
        private set { _bitsPerSample = value; } }

    private string _dataId;

    /// <summary>
    /// "data" в ASCII-кодах
    /// </summary>
    public string DataId { get { return _dataId; }
        private set { _dataId = value; } }

    private UInt32 _dataSize;

    /// <summary>
    /// Длина данных
    /// </summary>
    public UInt32 DataSize{get{return _dataSize;}
        private set{_dataSize=value;}}

    /// <summary>
    /// Сформировать WAV-заголовок на основе буфера
    /// </summary>
    /// <param name="buffer"></param>
    public void Parse(byte[] buffer)
    {
        // Checking the length first means the fixed-offset reads below cannot go past the end of
        // the buffer.
        if (buffer.Length < HeaderSize)
        {
            throw new WAVFormatException("Длина исходных данных для создания WAV-заголовка меньше длины WAV-заголовка {515BAC0C-B5BF-4EC6-8F5C-74BD1703ABBA}");
        }

        // All numeric fields in a RIFF header are little-endian.
        var reader = new LittleEndianReader();

        int offset = 0;
        ChunkId = Encoding.ASCII.GetString(buffer, offset, FieldSize);
        offset += FieldSize;
        // The tag is compared without regard to case, so "riff" is also accepted.
        if(!ChunkId.Equals(RiffChunkId, StringComparison.CurrentCultureIgnoreCase))
        {
            throw new WAVFormatException(string.Format("Неверное поле заголовка ChunkId: {0}   D1B1FA0A-4E42-4296-B923-19F600E269C3", ChunkId));
        }

        ChunkSize = reader.ReadUInt32(buffer, offset);
        offset += FieldSize;

        Format = Encoding.ASCII.GetString(buffer, offset, FieldSize);
        offset += FieldSize;
        if (!Format.Equals(WaveFormatId, StringComparison.CurrentCultureIgnoreCase))
        {
            throw new WAVFormatException(string.Format("Неверное поле заголовка Format: {0}   3993B203-0973-4637-B80C-79002977EDDF", Format));
        }

        // The subchunk id and size are read but not checked; any values pass.
        SubchunkId = Encoding.ASCII.GetString(buffer, offset, FieldSize);
        offset += FieldSize;
        SubchunkSize = reader.ReadUInt32(buffer, offset);
        offset += FieldSize;

        // The format, channel, rate and alignment values are taken as they are; for example 44100
        // Hz, 2 channels and 16 bits give a byte rate of 176400 and a block alignment of 4, but
        // nothing here checks that.
        AudioFormat = reader.ReadUInt16(buffer, offset);
        offset += sizeof(UInt16);
        ChannelCount = reader.ReadUInt16(buffer, offset);
        offset += sizeof(UInt16);

        SampleRate = reader.ReadUInt32(buffer, offset);
        offset += FieldSize;

        ByteRate = reader.ReadUInt32(buffer, offset);
        offset += FieldSize;

        BlockAlign = reader.ReadUInt16(buffer, offset);
        offset += sizeof(UInt16);
        BitsPerSample = reader.ReadUInt16(buffer, offset);
        offset += sizeof(UInt16);

        // The data tag is expected at offset 36; a file with extra chunks before it will not have
        // "data" here, and the tag is not checked.
        DataId = Encoding.ASCII.GetString(buffer, offset, FieldSize);
        offset += FieldSize;
        // This last field ends at byte 44, which equals HeaderSize.
        DataSize = reader.ReadUInt32(buffer, offset);
    }

    /// <summary>
    /// Reads exactly the 44 header bytes from the stream and leaves it positioned at the start of
    /// the sample data.
    /// </summary>
    public void Parse(Stream stream)
    {
        var header = new byte[HeaderSize];
        StreamExtensions.ReadFully(stream, header, 0, HeaderSize);

        Parse(header);
    }
}
