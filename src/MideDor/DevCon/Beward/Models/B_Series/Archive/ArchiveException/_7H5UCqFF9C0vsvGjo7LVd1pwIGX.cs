/*
 * Reads a recorded archive video stream split into blocks, each preceded by a 28-byte metadata
 * record whose big-endian length field says how many bytes follow. VideoStreamReader walks these
 * blocks and reassembles 44-byte frame headers and payloads that may straddle block boundaries. It
 * raises FrameReceived with new decoder settings whenever the codec differs from the previous
 * frame's, and ChunkReady for each non-service frame. ArchiveFragmentProvider8 asks the device,
 * day by day, for its 20-byte fragment records and keeps those overlapping the requested range.
 * The exceptions at the end signal the archive end marker and bad codec values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Utils.Threading;
using ArchiveException = MideDor.DevCon.Beward.Models.B_Series.Archive.ArchiveException;

/// <summary>
/// ReadFrames resets the per-stream state fields, and the buffers and _frameBuilder are reused for
/// every frame, so one instance serves one ReadFrames call at a time.
/// </summary>
internal class VideoStreamReader
    {
        /// <summary>
        /// Заголовок после маркеров
        /// </summary>
        private const int HeaderLength = 44;
 
        /// <summary>
        /// Доп.заголовки при сканировании
        /// </summary>
        private const int MetadataLength = 28;

        /// <summary>
        /// Реальный код используемого видеокодека
        /// </summary>
        private enum VideoCodec
        {
            H264VideoCodec = 1,
            MjpegVideoCodec = 3,
        }

        /// <summary>
        /// Размер полезных данных
        /// </summary>
        private int _payloadLength;

        /// <summary>
        /// Сколько всего данных можно прочитать из структуры без доп. операций с ней
        /// </summary>
        private int _availableLength;

        /// <summary>
        /// Код кадра (инкрементируется на единицу)
        /// </summary>
        private int? _lastFrameId;

        /// <summary>
        /// Время первого кадра в видеопотоке
        /// </summary>
        private uint _firstFrameTime;

        /// <summary>
        /// Время кадра относительно первого кадра
        /// </summary>
        private TimeSpan _frameTime;

        /// <summary>
        /// Первый кадр видеопотока ещё не обработан
        /// </summary>
        private bool _isFirstFrame;

        /// <summary>
        /// Есть ли служебный заголовок в кадре
        /// </summary>
        private bool _isServiceHeader;

        /// <summary>
        /// Видео кодек
        /// </summary>
        private VideoCodec? _currentCodec;

        /// <summary>
        /// Raised from ParseHeader when a non-service frame's codec differs from the previous one,
        /// carrying the matching CameraSettings object.
        /// </summary>
        public event EventHandler<FrameEventArgs> FrameReceived;

        /// <summary>
        /// Стрим из которого чтение происходит
        /// </summary>
        private readonly Stream _stream;

        /// <summary>
        /// Полезные данные
        /// </summary>
        private readonly byte[] _payloadBuffer = new byte[12288];

        /// <summary>
        /// Буфер для суммарного чтения метаданных
        /// </summary>
        private readonly byte[] _metadataBuffer = new byte[28];

        /// <summary>
        /// Основной заголовок видеопакета (в т.ч. маркеры)
        /// </summary>
        private readonly byte[] _headerBuffer = new byte[44];

        /// <summary>
        /// Accumulates one frame's payload across block boundaries: ReadPayloadData resets it,
        /// AppendFromStream appends each piece, and GetChunk hands the whole frame to ChunkReady.
        /// </summary>
        private readonly ChecksumCalculator _frameBuilder = new ChecksumCalculator(10);

        /// <summary>
        /// Raised once per completely read non-service frame with the reassembled payload and its
        /// time relative to the first frame.
        /// </summary>
        public event EventHandler<ChunkReadyEventArgs> ChunkReady;

        public VideoStreamReader(Stream stream)
        {
            _stream = stream;
        }

        /// <summary>
        /// buffProcessed is the offset inside the current block; it is passed to and returned from
        /// ReadHeader and ReadPayload, which read the next metadata record themselves when data
        /// crosses into a new block.
        /// </summary>
        public void ReadFrames()
        {
            try
            {
                // The stream must start with a metadata record; an end marker here means an empty
                // archive, so no event is raised.
                ReadMetadata();
            }
            catch (ArchiveException.EndOfFileException)
            {
                return;
            }

            int buffProcessed = 0;
            bool endOfFileReached = false;

            // State is reset after the first metadata record, so timestamps and frame numbers are
            // measured from the first header of this call.
            _isFirstFrame = true;
            _isServiceHeader = false;
            _lastFrameId = null;
            _currentCodec = null;

            while (!endOfFileReached)
            {
                int step;
                // Example: block length 1000 and offset 980 give step 20, so ReadHeader reads 20
                // bytes here and the remaining 24 after the next metadata record.
                if (buffProcessed + HeaderLength < _availableLength)
                {
                    step = HeaderLength;
                }
                else
                {
                    step = _availableLength - buffProcessed;

                }

                // ReadHeader returns 0 only when the end marker is met while finishing a split
                // header.
                buffProcessed = ReadHeader(step, buffProcessed);

                //корректный конец видеопотока
                if (buffProcessed == 0)
                    break;

                // ReadPayload returns 0 when the end marker interrupts a payload; the partly read
                // frame is then dropped without a ChunkReady event.
                buffProcessed = ReadPayload(buffProcessed);

                //достигнут конец потока
                if (buffProcessed == 0)
                {
                    endOfFileReached = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Reads only the part of the payload that lies in the current block; ReadPayloadData
        /// continues into later blocks for the rest.
        /// </summary>
        private int ReadPayload(int processed)
        {
            int step;
            if (processed + _payloadLength <= _availableLength)
            {
                step = _payloadLength;
            }
            else
            {
                step = _availableLength - processed;
            }

            return ReadPayloadData(step, processed);
        }

        /// <summary>
        /// Returns the new offset: processed + length when the payload fits, otherwise the bytes
        /// consumed in the last block reached. Example: payload 5000 at offset 44 in a 3000-byte
        /// block reads 2956, then a 1500-byte block wholly (2044 left becomes 544), then 544 from a
        /// larger next block, returning 544.
        /// </summary>
        private int ReadPayloadData(int length, int processed)
        {
            _frameBuilder.Reset();

            AppendFromStream(length);

            int processedB = processed + length;

            int remaining = _payloadLength - length;
            while (remaining != 0)
            {
                try
                {
                    ReadMetadata();
                }
                catch (ArchiveException.EndOfFileException)
                {
                    return 0;
                }

                //если пакет распределен между несколькими кадрами (метаданные могут быть только между пакетами, не в середине)
                if (remaining > _availableLength)
                {
                    AppendFromStream(_availableLength);
                    remaining -= _availableLength;

                }
                else
                {
                    //если весь пакет  в обрабатываемом фрейме
                    AppendFromStream(remaining);
                    processedB = remaining;
                    remaining = 0;
                }
            }

            // Service frames are still read off the stream to keep it aligned but are not
            // published.
            if (!_isServiceHeader)
            {
                OnChunkReady(_frameBuilder.GetChunk(), _frameTime);
            }

            return processedB;
        }

        /// <summary>
        /// Copies the bytes in pieces no larger than the 12288-byte buffer, so payload size is not
        /// limited by the buffer; a zero length reads nothing.
        /// </summary>
        private void AppendFromStream(int length)
        {
            if (length < 0)
                throw new InvalidDataException(string.Format("Некорректная длина данных {0}", length));

            while (length > 0)
            {
                int count = Math.Min(length, _payloadBuffer.Length);
                StreamHelper.ReadExactly(_stream, _payloadBuffer, 0, count);
                _frameBuilder.Append(_payloadBuffer, 0, count);
                length -= count;
            }
        }

        /// <summary>
        /// length is the part of the 44-byte header left in the current block; when it is short,
        /// the rest comes after the next metadata record and the returned offset becomes that rest,
        /// counted from the new block's start. Both parts land in _headerBuffer in order, so
        /// ParseHeader sees one contiguous header.
        /// </summary>
        private int ReadHeader(int length, int processed)
        {
            if (length < 0 || length > HeaderLength)
                throw new InvalidDataException(string.Format("Некорректная длина заголовка {0}", length));

            StreamHelper.ReadExactly(_stream, _headerBuffer, 0, length);

            int processedB = processed + length;
            int remaining = HeaderLength - length;

            if (remaining != 0)
            {
                try
                {
                    ReadMetadata();
                    StreamHelper.ReadExactly(_stream, _headerBuffer, HeaderLength - remaining, remaining);
                    processedB = remaining;
                }
                catch (ArchiveException.EndOfFileException)
                {
                    return 0;
                }
            }

            ParseHeader(_headerBuffer);
            return processedB;
        }

        /// <summary>
        /// Reads big-endian fields at fixed offsets: the int at 4 minus 32 becomes the payload
        /// length, the uint at 36 a millisecond timestamp, the byte at 20 the codec and the int at
        /// 8 the frame number.
        /// </summary>
        private void ParseHeader(byte[] header)
        {
            _payloadLength = ((BigEndianReader)BigEndianReader.Instance()).ReadInt32(header, 4) - 32;
            if (_isFirstFrame)
            {
                // The first header of each ReadFrames call becomes the time origin, so its own
                // _frameTime is zero.
                _firstFrameTime = ((BigEndianReader)BigEndianReader.Instance()).ReadUInt32(header, 36);
                _isFirstFrame = false;
            }

            uint ts = ((BigEndianReader)BigEndianReader.Instance()).ReadUInt32(header, 36);
            _frameTime = TimeSpan.FromMilliseconds(ts - _firstFrameTime);
            // Codec and sequence are checked only for non-service headers, so service headers
            // never raise FrameReceived or move _lastFrameId.
            _isServiceHeader = IsServiceHeader(header);

            if (!_isServiceHeader)
            {
                VideoCodec videoCodec = (VideoCodec)header[20];
                ApplyVideoCodec(videoCodec);

                int frameId = ((BigEndianReader)BigEndianReader.Instance()).ReadInt32(header, 8);
                CheckFrameSequence(frameId);
            }
        }

        /// <summary>
        /// A gap or repeat only logs an error and reading goes on; the first frame just sets the
        /// reference. Example: previous 41 and current 43 logs, current 42 does not.
        /// </summary>
        private void CheckFrameSequence(int frameId)
        {
            if (_lastFrameId.HasValue)
            {
                //повторный обсчет кадров (нормальное событие каждые час/2часа)
                if (frameId - _lastFrameId.Value != 1)
                {
                    Logger.LogError(string.Format("Нарушение последовательности кадров, предыдущее значение {0}, текущее значение {1}", _lastFrameId, frameId));
                }
            }
            _lastFrameId = frameId;
        }

        /// <summary>
        /// Raises FrameReceived only when the codec differs from the previous non-service frame's,
        /// including the first frame while _currentCodec is null; any other byte value stops the
        /// read with WrongVideoCodecException.
        /// </summary>
        private void ApplyVideoCodec(VideoCodec codec)
        {
            switch (codec)
            {
                case VideoCodec.H264VideoCodec:
                case VideoCodec.MjpegVideoCodec:
                    //пересоздавать декодер в случае альтернирования [в архиве могут быть варианты h263 и mjpeg] слишком накладно
                    if (_currentCodec != codec)
                    {
                        CameraSettings videoDecoder;
                        if (codec == VideoCodec.H264VideoCodec)
                        {
                            videoDecoder = new NalUnitValidator(false);
                        }
                        else
                        {
                            videoDecoder = new FrameBuffer6();
                        }
                        CameraSettings settings = videoDecoder;
                        OnFrameReceived(settings);
                    }
                    _currentCodec = codec;
                    break;

                default:
                    throw new ArchiveException.WrongVideoCodecException(string.Format("Некорректное значение видео кодека {0}", codec));
            }
        }

        /// <summary>
        /// Reads the next 28-byte metadata record and sets _availableLength from its big-endian int
        /// at offset 24. A headerStart match in the record is treated as the archive end and thrown
        /// as EndOfFileException, which callers turn into a 0 return or an early exit.
        /// </summary>
        private void ReadMetadata()
        {
            byte[] headerStart = new byte[5] { 103, 69, 0, 0, 57 };

            StreamHelper.ReadExactly(_stream, _metadataBuffer, 0, MetadataLength);

            if (ByteSearch.IndexOf2(_metadataBuffer, headerStart, 0, headerStart.Length) != -1)
            {
                throw new ArchiveException.EndOfFileException();
            }
 
            _availableLength = ((BigEndianReader)BigEndianReader.Instance()).ReadInt32(_metadataBuffer, 24);
            if (_availableLength < 0)
                throw new InvalidDataException(string.Format("Некорректная длина данных {0}", _availableLength));
        }

        private bool IsServiceHeader(byte[] header)
        {
            if (header[3] == 13)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Уведомляет окружающий мир о преобразователях видеопотока, которые следует наложить
        /// </summary>
        protected virtual void OnFrameReceived(CameraSettings settings)
        {
            // Copying the delegate to a local keeps an unsubscribe on another thread from making
            // it null between the check and the call.
            EventHandler<FrameEventArgs> eventHandler = this.FrameReceived;
            if (eventHandler != null)
            {
                FrameEventArgs eventArgs = new FrameEventArgs
                {
                    Settings = settings
                };
                eventHandler(this, eventArgs);
            }

        }

        protected virtual void OnChunkReady(ByteDataChunk chunk, TimeSpan timestamp)
        {
            EventHandler<ChunkReadyEventArgs> eventHandler = this.ChunkReady;
            if (eventHandler != null)
            {
                ChunkReadyEventArgs eventArgs = new ChunkReadyEventArgs
                {
                    Chunk = chunk,
                    Timestamp = timestamp
                };
                eventHandler(this, eventArgs);
            }
        }
    }

/// <summary>
/// Carries one reassembled frame payload and its offset from the first frame of the stream.
/// </summary>
public class ChunkReadyEventArgs : EventArgs
    {
        public ByteDataChunk Chunk;
        public TimeSpan Timestamp;
    }

/// <summary>
/// Lists archive fragments stored on a device, reusing one ArchiveReader created on first use.
/// </summary>
internal class ArchiveFragmentProvider8
    {

        /// <summary>
        /// Длина записи фрагмента архива
        /// </summary>
        private const int RecordLength = 20;

        private readonly ConnectionParameters _connectionParameters;
        private ArchiveReader _archiveReader;
        private readonly byte[] _recordBuffer = new byte[RecordLength];


        public ArchiveFragmentProvider8(ConnectionParameters conParams)
        {
            _connectionParameters = conParams;

        }

        /// <summary>
        /// Uses the externally configured port when the storage entry for the default port is
        /// marked as externally defined, otherwise asks BewardDeviceClient for its default port.
        /// </summary>
        private int GetPortNumber()
        {
            ExternalNetworkPortInfo portIndexInfo = _connectionParameters.ExternalNetworkPortStorage[BewardDeviceClient.DefaultPort];

            BewardDeviceClient broadcastBasedDeviceScanner = new BewardDeviceClient(_connectionParameters);
            int tcpPortNumber = portIndexInfo.IsExternallyDefined ? portIndexInfo.PortValue : broadcastBasedDeviceScanner.GetDefaultPort();
            return tcpPortNumber;

        }

        private void CreateArchiveReader()
        {
            int portNumber = GetPortNumber();

            _archiveReader = new ArchiveReader(_connectionParameters, portNumber);
        }


        public List<ArchiveFragment> GetFragments(DateTime from, DateTime to)
        {
            // The HashLock keyed by the device address is held for the whole call, covering the
            // lazy reader creation and the shared _recordBuffer.
            using (new HashLock<string>(_connectionParameters.Address))
            {
                if (_archiveReader == null)
                {
                    CreateArchiveReader();
                }

                List<ArchiveFragment> resultList = new List<ArchiveFragment>();

                /*Перебор по дням в указанном диапазоне */
                DateTime currentDate = from.ToLocalTime().Date;
                // Days are compared in local time and the end day is included, so from and to on
                // the same local day make exactly one request.
                while (currentDate.Date <= to.ToLocalTime().Date)
                {
                    // The connection is opened and closed for every day, even if a request throws.
                    _archiveReader.Connect();
                    try
                    {
                        var response = _archiveReader.RequestFragments(currentDate);
                        // Filtering uses the exact from and to, not the day bounds, so fragments
                        // outside the range on the first and last day are dropped.
                        resultList.AddRange(ParseFragments(response, from, to));
                    }
                    finally
                    {
                        _archiveReader.Disconnect();
                    }

                    currentDate = currentDate.AddDays(1);
                }

                return resultList;
            }

        }

        /// <summary>
        /// Cuts the response into 20-byte records; bytes after the last whole record are ignored.
        /// Example: 45 bytes give records at 0 and 20, and one at 40 would end at 60, so the loop
        /// stops.
        /// </summary>
        private List<ArchiveFragment> ParseFragments(ByteDataChunk data, DateTime from, DateTime to)
        {
            List<ArchiveFragment> list = new List<ArchiveFragment>();
            int num = 0;
            do
            {
                int num2 = num * RecordLength;
                num++;

                if (num2 + RecordLength > data.Length)
                    break;

                Buffer.BlockCopy(data.Buffer, num2, _recordBuffer, 0, RecordLength);
                ArchiveFragment item = ParseFragment(_recordBuffer);

                // Both comparisons are strict, so a fragment ending exactly at from or starting
                // exactly at to is left out.
                if (from < item.EndTime)
                {
                    if (item.StartTime < to)
                    {
                        list.Add(item);
                    }
                }
            }
            while (true);

            return list;
        }

        private ArchiveFragment ParseFragment(byte[] record)
        {
            // RecordLength - 12 and RecordLength - 8 put the start time at offset 8 and the end
            // time at offset 12 of the record.
            DateTime startTime = PackedDateTimeConverter.DeserializeDateTime(record, RecordLength - 12).ToUniversalTime();
            DateTime endTime = PackedDateTimeConverter.DeserializeDateTime(record, RecordLength - 8).ToUniversalTime();
            ArchiveFragment result = new ArchiveFragment(startTime, endTime);

            return result;
        }
    }
namespace MideDor.DevCon.Beward.Models.B_Series.Archive.ArchiveException
{
    /// <summary>
    /// Thrown by ReadMetadata when the end sequence appears; VideoStreamReader catches it at each
    /// read site to end reading instead of letting it escape.
    /// </summary>
    [Serializable()]
    internal class EndOfFileException : System.Exception
    {
        public EndOfFileException(string message) : base(message)
        {

        }

        public EndOfFileException() : base()
        {

        }
    }

    [Serializable()]
    internal class WrongSearchTimeException : System.Exception
    {
        public WrongSearchTimeException(string message) : base(message)
        {

        }

        public WrongSearchTimeException(string message, Exception inner) : base(message, inner)
        {

        }

        public WrongSearchTimeException() : base()
        {

        }
    }

    /// <summary>
    /// Thrown by ApplyVideoCodec for a codec byte other than the two known values;
    /// VideoStreamReader does not catch it, so it propagates out of ReadFrames.
    /// </summary>
    [Serializable()]
    internal class WrongVideoCodecException : System.Exception
    {
        public WrongVideoCodecException(string message) : base(message)
        {

        }

        public WrongVideoCodecException(string message, Exception inner) : base(message, inner)
        {

        }

        public WrongVideoCodecException() : base()
        {

        }
    }
}
