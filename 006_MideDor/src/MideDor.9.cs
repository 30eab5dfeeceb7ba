/*
 * Registers a Toshiba camera plugin with the host and supplies readers that cut single frames out
 * of a camera's byte stream. The host calls Initialize, which sets the log manager and registers
 * the device type, its ONVIF discovery rule and an MJPEG-over-HTTP extra stream handled by
 * MjpegStream5. BufferedFrameReader6 holds the shared buffer state: bytes from ReadPosition up to
 * DataEnd are unread, Available is their count, and FillBuffer appends new bytes at DataEnd.
 * MultipartFrameReader finds each frame through its Content-Length or DataLen header, while
 * MarkerFrameReader finds it between a start and an end byte marker. Both return null when a read
 * from the stream returns no bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;

using Gardalor;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;

using Basic.Device.Discovery;
using Basic.Device.Discovery.Verificators.RegularExpression;

using Gardalor.IpDevices;

using Gardalor.IpDevices.Registration;
using Basic;

using MideDor.DevCon.Toshiba.Basic.Parser;
using System.Web;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

//этот класс в Gardalor CDK вызывается при подключении плагинов
//программа вызывает метод Initialize чтобы инициализировать регистрацию плагина
public class ToshibaPlugin : IPlugin
{
    public const string DeviceTypeGuidText = "61D0DDC3-8D6C-4dea-BDF0-EFBBD77F543F";
    public const string BrandName = "Toshiba";

    /// <summary>
    /// Filled once by the static constructor; RegMideDorPlugin looks up the model name by the
    /// device GUID, so the GUID parsed from DeviceTypeGuidText must be a key here or that lookup
    /// throws KeyNotFoundException.
    /// </summary>
    public static Dictionary<Guid, string> ModelNamesByGuid;
    /// <summary>
    /// Runs once before the class is first used, so every model in the dictionary is registered
    /// with DeviceTypeRegistry before the host can call Initialize on an instance.
    /// </summary>
    static ToshibaPlugin()
    {
        //Ассоциация идентификаторов устройств с названиями моделей
        //(только для удобства отображения верных имен моделей перечислены ниже)
        ModelNamesByGuid = new Dictionary<Guid, string>();

        ModelNamesByGuid.Add(new Guid(DeviceTypeGuidText), "IK-WB0X, IK_WR0X");//IK-WB0X = IP-Camera IK-WB0X, IK_WR0X = Wide Angle IP-Camera IK-WR0X

        foreach (Guid key in ModelNamesByGuid.Keys)
        {
            DeviceTypeRegistry.RegisterModel(key, ModelNamesByGuid[key]);
        }
    }

    public Guid Id
    {
        // A new Guid is parsed from the same text on each call, so every call returns an equal
        // value.
        get { return new Guid("9CF6D48F-59D9-4471-B2D5-36D3B9037BFF"); }
    }
    public string Name
    {
        get { return BrandName; }
    }
    public string ProductName
    {
        get { return "Macroscop"; }
    }
    public void Initialize(IPluginHost host)
    {
        // Set before RegMideDorPlugin runs, so the log manager is in place before any device type
        // is registered.
        LogFacade.LogManager = host.GetCamerasLogManager();

        RegMideDorPlugin(host);
    }//Initialize

    //Регистрация всех MideDor-устройств, обнаруживаемых плагином
    private void RegMideDorPlugin(IPluginHost b)
    {
        //Регистрация модели MideDor
        DevType_RegInfo devType = new DevType_RegInfo();
        // Discovery matches ONVIF devices against the brand name with a case-insensitive regular
        // expression; the next two arguments are null and no verification flags are set.
        devType.GetDiscoveryKit = () =>
            {
                return new OnvifDiscoveryKit(
                    new Regex(BrandName, RegexOptions.IgnoreCase), null, null, RegexVerificationFlags.None);
            };

        devType.DeviceTypeGuid = new Guid(DeviceTypeGuidText);
        devType.DevTypeModelName = ModelNamesByGuid[devType.DeviceTypeGuid];
        devType.DevTypeBrandName = BrandName;
        devType.Capabilities = DevType_Capabilities.Audio;

        // Only the first sub-stream parameter set decides the provider: when it is MJPEG, the
        // extra stream is read by MjpegStream5; otherwise the service keeps its default provider
        // types.
        devType.GetCameraService = (conParam, subParams) =>
            {
                CameraService dev = new CameraService(conParam, subParams);
                if (subParams[0].StreamFormat == VideoStreamFormats.MJPEG)
                {
                    dev.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(MjpegStream5);
                }
                return dev;
            };

        //Задает доступные настройки MideDor
        devType.SetDeviceParameters = (conParams, subParams) =>
            {
                // Camera settings are pushed only for MJPEG; the delegate reports success in every
                // case, including other formats.
                if (subParams.StreamFormat == VideoStreamFormats.MJPEG)
                {
                    MjpegStream5.SetCameraSettings(conParams, subParams);
                }
                return true;
            };

        b.RegisterDevType(devType);

        {//Регистрация транслируемого MideDor потока MJPEG
            // Describes the one stream this plugin offers: MJPEG over HTTP, only as the extra
            // stream, matching the provider chosen in GetCameraService.
            MediaStream_RegInfo msri = new MediaStream_RegInfo();
            msri.DeviceTypeGuid = new Guid(DeviceTypeGuidText);
            msri.StreamFormat = VideoStreamFormats.MJPEG;
            msri.ConnectionType = NetworkConnectionTypes.Http;
            msri.Capabilities.SupportedStreamTypes = ChannelStreamTypes.ExtraStream;

            msri.Capabilities.SupportedExtraParameters = new DeviceParameters[2];

            msri.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];

            b.RegisterMediaStreamInfo(msri);
        }
    }//RegMideDorPlugin
}//ToshibaPlugin

//предоставляет интерфейс для чтения из Stream
public class BufferedFrameReader6
{
    protected Stream Source;

    protected byte[] Buffer;
    /// <summary>
    /// 20 MiB: EnsureCapacity refuses to grow once capacity is past this and ParsePayloadSize
    /// rejects larger sizes, so corrupt camera data ends in an IOException rather than unbounded
    /// growth.
    /// </summary>
    protected const int MaxBufferSize = 1024 * 1024 * 20;

    /// <summary>
    /// Subclasses search for a header or marker only while more than this many bytes are unread.
    /// </summary>
    protected int HeaderLength;

    protected const int ReadChunkSize = 102400;

    /// <summary>
    /// Index of the first unread byte in Buffer.
    /// </summary>
    protected int ReadPosition;
    /// <summary>
    /// Index just past the last byte read from Source; new data is appended here.
    /// </summary>
    protected int DataEnd;
    /// <summary>
    /// Kept equal to DataEnd - ReadPosition after every change of either index.
    /// </summary>
    protected int Available;

    /// <summary>
    /// Initial size of 256 KiB; it grows only through EnsureCapacity.
    /// </summary>
    protected int BufferCapacity = 262144;

    public BufferedFrameReader6(Stream st)
    {
        Source = st;
        Buffer = new byte[BufferCapacity];
        Available = 0;
        ReadPosition = 0;
        DataEnd = 0;
    }

    /// <summary>
    /// Makes room for loadSize bytes, then performs one Read, which may return fewer; a return of 0
    /// is taken by both readers as the end of the stream.
    /// </summary>
    public int FillBuffer(int loadSize)
    {
        EnsureCapacity(loadSize);
        int readSize = Source.Read(Buffer, DataEnd, loadSize);
        DataEnd += readSize;
        Available = DataEnd - ReadPosition;
        return readSize;
    }

    /// <summary>
    /// Grows the buffer in steps of spaceSize until at least spaceSize bytes are free after
    /// DataEnd. Example: capacity 262144, DataEnd 200000 and spaceSize 102400 leave 62144 free, so
    /// the buffer grows to 364544 with 164544 free and the loop ends. Throws once capacity already
    /// exceeds MaxBufferSize.
    /// </summary>
    public void EnsureCapacity(int spaceSize)
    {
        while (BufferCapacity - DataEnd < spaceSize)
        {
            if (BufferCapacity > MaxBufferSize)
            {
                throw new IOException("Буффер кадров достиг " + BufferCapacity.ToString() + " б (камера шлёт неверные данные)");
            }
            Array.Resize(ref Buffer, BufferCapacity + spaceSize);
            BufferCapacity += spaceSize;
        }
    }

    public void EnsureCapacity(byte[] buff, int bytes_readed, int min_buff_len, int space_size)
    {
        for (; bytes_readed - min_buff_len < space_size; bytes_readed += space_size)
        {
            if (bytes_readed > MaxBufferSize)
            {
                throw new IOException("Буффер кадров достиг " + bytes_readed.ToString() + " б (камера шлёт неверные данные)");
            }
            Array.Resize(ref buff, bytes_readed + space_size);
        }
    }

    /// <summary>
    /// The base version yields no frame; each subclass overrides it with its own framing rule.
    /// </summary>
    public virtual byte[] ReadFrame()
    {
        return null;
    }
}

//MJPEG (camera) extracting: Cut HTTP headers (like Content-Type: image/jpeg и тп) from video data 
public class MultipartFrameReader : BufferedFrameReader6
{
    /// <summary>
    /// True between a parsed header and the copying of its body, so a later loop pass copies the
    /// frame once enough bytes have arrived.
    /// </summary>
    private bool header_processed;
    private string _content_type;
    private int _payload_size;

    public MultipartFrameReader(Stream st) : base(st)
    {
        // 14 bytes: a header is not parsed until more than that many bytes are unread.
        HeaderLength = "Content-Length".Length;
        header_processed = false;
        _payload_size = -1;
        _content_type = string.Empty;
    }
    /// <summary>
    /// Scans unread bytes for CR LF pairs, decoding each line without its CR, and stops at the
    /// first empty line seen after a positive length. Example: a line Content-Length: 5120 followed
    /// by an empty line sets _payload_size to 5120 and moves ReadPosition to the first body byte;
    /// boundary lines are ignored. If no such empty line is complete yet, the size is reset and
    /// ReadPosition is left alone, so the next call rescans the same header with more data.
    /// </summary>
    private bool ProcessMjpegHeader()
    {
        bool found = false;
        int prevPos = ReadPosition;
        int lineStart = prevPos;
        int pos = prevPos + 1;
        for (; !found && pos < DataEnd; pos++)
        {
            if (Buffer[prevPos] == 13 && Buffer[pos] == 10)
            {
                string headerLine = Encoding.ASCII.GetString(Buffer, lineStart, prevPos - lineStart);
                lineStart = pos + 1;
                headerLine.ToLower();
                if (headerLine.StartsWith("content-length", StringComparison.OrdinalIgnoreCase))
                {
                    Match match = Regex.Match(headerLine, "\\d+");
                    if (match != Match.Empty)
                    {
                        // Either a Content-Length or a DataLen line sets the size; if both appear,
                        // the later line wins.
                        _payload_size = ParsePayloadSize(match.Value);
                    }
                }
                if (headerLine.StartsWith("DataLen", StringComparison.OrdinalIgnoreCase))
                {
                    Match dataLenMatch = Regex.Match(headerLine, "\\d+");
                    if (dataLenMatch != Match.Empty)
                    {
                        _payload_size = ParsePayloadSize(dataLenMatch.Value);
                    }
                }
                if (headerLine.StartsWith("content-type", StringComparison.OrdinalIgnoreCase))
                {
                    // Only the text between the first and second colon is kept, so Content-Type:
                    // image/jpeg yields image/jpeg.
                    string[] headerParts = headerLine.Split(new char[] { ':' });
                    if (headerParts.Length > 1)
                    {
                        _content_type = headerParts[1].Trim();
                    }
                }
                found = (headerLine == "") && (_payload_size > 0);
            }
            prevPos = pos;
        }
        if (found)
        {
            // The loop advanced pos past the LF of the empty line, so this is the first body byte.
            ReadPosition = pos;
            Available = DataEnd - ReadPosition;
        }
        else
        {
            _payload_size = -1;
        }
        return found;
    }

    /// <summary>
    /// Throws IOException for digits that do not fit in an int or for a size above MaxBufferSize,
    /// so one bad header stops reading instead of allocating a huge frame.
    /// </summary>
    private static int ParsePayloadSize(string value)
    {
        int size;
        if (!int.TryParse(value, out size) || size > MaxBufferSize)
        {
            throw new IOException("Размер кадра " + value + " б превышает допустимый (камера шлёт неверные данные)");
        }
        return size;
    }

    /// <summary>
    /// Loops until one frame is copied out: parse a header once enough bytes are unread, then wait
    /// until Available covers _payload_size, reading 100 KiB chunks in between.
    /// </summary>
    public override byte[] ReadFrame()
    {
        byte[] buffer = null;
        _payload_size = -1;
        _content_type = string.Empty;

        while (buffer == null)
        {
            //если тело фрейма ранее (при разборе хэдера) обнаружено - то вернем его
            if ((Available >= _payload_size) && header_processed)
            {
                buffer = new byte[_payload_size];

                //выделяем право в буфере точно на размер одного фрейма
                //Buffer содержит один фрейм и начало следующего фрейма
                System.Buffer.BlockCopy(Buffer, ReadPosition, buffer, 0, _payload_size);
                // Bytes after the body, such as the next boundary, stay unread for the following
                // call.
                ReadPosition += _payload_size;
                Available = DataEnd - ReadPosition;

                header_processed = false;
                //возвращаем содержимое фрейма
                return buffer;
            }

            if (Available > HeaderLength)
            {
                if (!header_processed)
                {
                    header_processed = ProcessMjpegHeader();
                }
            }

            //если есть _payload_size - то в буфере есть данные обнаруженные ранее
            if (!header_processed || (Available < _payload_size))
            {
                // When fewer than ReadChunkSize bytes are free at the end, unread bytes move to
                // index 0. Example: capacity 262144, ReadPosition 200000 and DataEnd 250000 leave
                // 12144 free, so 50000 bytes move to the front and DataEnd becomes 50000. If space
                // is still short with ReadPosition at 0, FillBuffer grows the buffer, which lets a
                // frame larger than the buffer accumulate.
                if ((BufferCapacity - DataEnd) < ReadChunkSize)
                {
                    if (Available != 0 && ReadPosition != 0)
                    {
                        if (Available + ReadPosition <= Buffer.Length)
                        {
                            System.Buffer.BlockCopy(Buffer, ReadPosition, Buffer, 0, Available);
                        }
                        else
                        {
                            throw new Exception("Ошибка: " + Available.ToString() + " + " + ReadPosition.ToString() + " > " + Buffer.Length.ToString());
                        }
                    }
                    ReadPosition = 0;
                    DataEnd = Available;
                }

                // A zero-byte read means the stream ended, and null is returned without a frame.
                if (FillBuffer(ReadChunkSize) == 0)
                {
                    return null;
                }
            }
        }

        //тело фрейма
        return buffer;
    }

    /// <summary>
    /// Size of the last frame returned; ReadFrame resets it to -1 when it next starts.
    /// </summary>
    public int PayloadLength
    {
        get { return _payload_size; }
    }
    /// <summary>
    /// Content type from the header of the last frame, or empty if none was sent; also reset at the
    /// start of each ReadFrame.
    /// </summary>
    public string ContentType
    {
        get { return _content_type; }
    }
}

//выделение кадров из Stream по идентификаторам начала и конца блока
public class MarkerFrameReader : BufferedFrameReader6
{
    protected byte[] StartMarker;
    protected byte[] EndMarker;
    protected IncomingBorder Border;
    /// <summary>
    /// True while searching for StartMarker; _find_stopid takes over once a start has been found.
    /// </summary>
    protected bool expectingStart;
    protected bool _find_stopid;
    /// <summary>
    /// Absolute index of the current frame's start marker, or -1 when no frame is in progress;
    /// compaction moves it to 0.
    /// </summary>
    protected int startIndex;
    protected int endIndex;

    public MarkerFrameReader(Stream st, byte[] StreamIDstartSequence, byte[] StreamIDstopSequence, IncomingBorder whichArrSplitter)
        : base(st)
    {
        // The longer marker's length, so a search runs only while more unread bytes are present
        // than either marker holds.
        HeaderLength = Math.Max(StreamIDstartSequence.Length, StreamIDstopSequence.Length);
        StartMarker = StreamIDstartSequence;
        EndMarker = StreamIDstopSequence;
        Border = whichArrSplitter;
        expectingStart = true;
        _find_stopid = false;
        startIndex = -1;
        endIndex = -1;
    }

    /// <summary>
    /// Alternates between finding StartMarker and EndMarker, keeping the buffer tail on a miss so a
    /// marker split across two reads is still matched, and cuts the frame according to Border.
    /// Returns null when the stream ends before a frame is complete.
    /// </summary>
    public override byte[] ReadFrame()
    {
        byte[] buffer = null;
        bool stopid_not_found = false;

        while (buffer == null)
        {
            if (Available > HeaderLength)
            {
                if (expectingStart)
                {
                    startIndex = ByteSearch.IndexOf(Buffer, StartMarker, ReadPosition, Available);
                    if (startIndex == -1)
                    {//бежим дальше
                        // Keeps the last StartMarker.Length bytes unread, since they may begin a
                        // marker whose rest has not arrived.
                        ReadPosition = DataEnd - StartMarker.Length;
                        Available = StartMarker.Length;
                    }
                    else
                    {
                        // A marker ending exactly at DataEnd is moved to the front so the rest of
                        // the buffer is free for the frame body.
                        if (startIndex + StartMarker.Length == DataEnd)
                        {//строим фрейм с первого блока заголовка
                            System.Buffer.BlockCopy(Buffer, startIndex, Buffer, 0, StartMarker.Length);
                            startIndex = 0;
                            DataEnd = StartMarker.Length;
                        }
                        //начало идентификатора блока найдено, начало блока/фрейма удовлетворяет - дальше ищем конец блока/фрейма
                        ReadPosition = startIndex + StartMarker.Length;
                        Available = DataEnd - ReadPosition;
                        expectingStart = false;
                        _find_stopid = true;
                        continue;//без вызова FillBuffer, на случай если конец найден в текущем буфере
                    }
                }
                if (_find_stopid)
                {
                    endIndex = ByteSearch.IndexOf(Buffer, EndMarker, ReadPosition, Available);
                    // On a miss the last EndMarker.Length bytes stay unread, and stopid_not_found
                    // tells the compaction below to resume the end search there.
                    if (endIndex == -1)
                    {
                        //чтобы окончание идентификатора не обрезалось, то
                        ReadPosition = DataEnd - EndMarker.Length;
                        Available = EndMarker.Length;
                        stopid_not_found = true;
                    }
                    else
                    {
                        // ReadPosition stops at the end marker, not past it, so those bytes are
                        // searched again by the next call; when both markers are the same
                        // sequence, the end of one frame serves as the start of the next.
                        ReadPosition = endIndex;
                        Available = DataEnd - ReadPosition;
                        expectingStart = true;
                        _find_stopid = false;

                        int payload_size;
                        //упаковка фрейма по границам (без них, слева/справа/с обоих)
                        switch (Border)
                        {
                            case IncomingBorder.NoBorders:
                                payload_size = endIndex - (startIndex + StartMarker.Length);
                                buffer = new byte[payload_size];
                                System.Buffer.BlockCopy(Buffer, startIndex + StartMarker.Length, buffer, 0, payload_size);
                                break;
                            case IncomingBorder.First:
                                payload_size = endIndex - startIndex;
                                buffer = new byte[payload_size];
                                System.Buffer.BlockCopy(Buffer, startIndex, buffer, 0, payload_size);
                                break;
                            case IncomingBorder.Last:
                                payload_size = (endIndex + EndMarker.Length) - (startIndex + StartMarker.Length);
                                buffer = new byte[payload_size];
                                System.Buffer.BlockCopy(Buffer, startIndex + StartMarker.Length, buffer, 0, payload_size);
                                break;
                            case IncomingBorder.Both:
                                payload_size = (endIndex + EndMarker.Length) - startIndex;
                                buffer = new byte[payload_size];
                                System.Buffer.BlockCopy(Buffer, startIndex, buffer, 0, payload_size);
                                break;
                        }
                        startIndex = endIndex = -1;
                        break;//усе, вернем кадр
                    }
                }
            }
            // Too few unread bytes to search: compact when less than a chunk is free at the end,
            // then read another chunk.
            if (Available <= HeaderLength)
            {
                // With a frame in progress, everything from its start marker moves to index 0 and
                // the search resumes at the kept end-marker tail or just after the start marker.
                // When startIndex is already 0 nothing moves, and FillBuffer grows the buffer
                // instead, up to the MaxBufferSize limit.
                if ((startIndex > 0) && ((BufferCapacity - DataEnd) < ReadChunkSize))
                {
                    //обрезаем ранее пройденное
                    System.Buffer.BlockCopy(Buffer, startIndex, Buffer, 0, DataEnd - startIndex);
                    DataEnd -= (startIndex);
                    startIndex = 0;

                    if (stopid_not_found)
                    {
                        ReadPosition = DataEnd - EndMarker.Length;
                    }
                    else
                    {
                        ReadPosition = StartMarker.Length;
                    }

                    Available = DataEnd - ReadPosition;
                    stopid_not_found = false;
                }
                // With no frame in progress, only the unread tail moves to the front.
                if ((startIndex == -1) && ((BufferCapacity - DataEnd) < ReadChunkSize))
                {
                    System.Buffer.BlockCopy(Buffer, ReadPosition, Buffer, 0, DataEnd - ReadPosition);
                    DataEnd -= ReadPosition;
                    ReadPosition = 0;
                    Available = DataEnd - ReadPosition;
                }
                // A read returning no bytes ends the loop while buffer is still null, so the call
                // returns null.
                if (FillBuffer(ReadChunkSize) <= 0) { break; }
            }
        }
        return buffer;
    }
}
