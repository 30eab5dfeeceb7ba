/*
 * Turns a device's packetized byte stream into video and sound frames. Each packet arrives with a
 * FrameHeader2 header at OnNewDataStreamData, which first checks that the packet's seconds counter
 * advanced by exactly one. It then splits the payload at 00 00 01 markers: the byte after each
 * marker picks a header layout, and that header's length field decides where the search for the
 * next marker starts. The bytes in between are gathered in a chunk queue and handed to the H.264
 * assembler or the G.711 sound tracker when the next marker arrives. ProtocolStreamReader
 * separately reads ASCII replies of a chosen packet type from a network stream.
 */
using System;
using System.Linq;
using System.Text;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.Frames.Sound;
using Basic.Utils.Structure;
using Basic;
using Basic.Exceptions;
using Basic.Parsing.TransportLevel.Custom;
using Basic.Data;
using System.Net.Sockets;
using System.IO;

/// <summary>
/// Keeps its parse state between packets: the type of the frame being gathered, the last seconds
/// value, and the queued bytes. A frame that spans several packets therefore keeps growing until a
/// later marker closes it.
/// </summary>
class StreamFrameProvider : FrameProviderBase9
{
    private const int ReconnectDetectLimit = 5;

    protected FrameAssembler3 videoReader;
    protected RawSoundFrameTracker soundReader;
    protected FrameStreamReader streamReader;

        /// <summary>
        /// Each value is the byte that follows the 00 00 01 marker. The two conventional codes are
        /// mapped to IFrame and PFrame before parsing.
        /// </summary>
        public enum FrameType: int
        {
            IFrame = 0xFC,
            PFrame = 0xFD,
            InformationFrame = 0xF9,
            ConventionalIFrame = 103, // 0x67
            ConventionalPFrame = 97,  // 0x61
            G711Frame = 0xfa,
        }

        /// <summary>
        /// Null means no frame is being gathered, so the next marker has nothing to flush.
        /// </summary>
        protected FrameType? currentFrameType = null;
        /// <summary>
        /// Null until the first packet after a connect, so that packet never triggers a restart.
        /// </summary>
        private int? secNumber = null; 
        protected readonly ChunkQueue2 chunkQueue = new ChunkQueue2(10);
        private readonly IFrameContext frameContext = new H264VideoCodec(false);
        private readonly IAudioFormat audioFormat = new DefaultAudioFormat();
        private readonly BigEndianReader bigEndianReader = new BigEndianReader();

        public StreamFrameProvider(ConnectionParameters conParams, SubStreamParameters subParams) :
            base(conParams, subParams)
        {
        }

        public StreamFrameProvider(ConnectionParameters conParams, ArchiveSubStreamParameters archiveSubParams) :
                    base(conParams, archiveSubParams)
        {
        }

        protected override Boolean ConnectToDevice()
        {
        // Resetting the counter here stops a reconnect from looking like a time jump.
        secNumber = null;
            _InitMediaStreamsManager();
            streamReader.Start();
            return true;
        }

        protected virtual void _InitMediaStreamsManager()
        {
            streamReader = new FrameStreamReader(ConParams, SubParams);
        }

        protected override void DisconnectFromDevice()
        {
            if (streamReader != null)
            {
                streamReader.Stop();
                streamReader = null;
            }
        }

        protected override ChunkParser DataChunkEnumeratorMethod()
        {
            // Uses streamReader, so it needs a prior ConnectToDevice; after DisconnectFromDevice
            // the field is null.
            return new ArchiveFrameReader(streamReader.Stream, null);
        }

        protected override void InitFrameTracker()
        {
            // Drops bytes left over from an earlier session so they are not glued onto the first
            // new frame.
            chunkQueue.Clear();
            InitFramesOptimizer();
            if (conParams.IsSoundOn)
            {
                soundReader = new RawSoundFrameTracker(ReferencedBytes);
                soundReader.RawSoundFrameCreated += OnNewRawSoundFrame;
            }

            // Every packet the border reader decodes with FrameHeader2 is routed to
            // OnNewDataStreamData.
            var sp = ServiceLocator.CreateBorderReader<FrameCallbackSlot>(DataStreamer);
            sp.PacketReceived += OnNewDataStreamData;
            sp.ConnectWithReconnect<FrameHeader2>();
        }

        protected virtual void InitFramesOptimizer()
        {
            videoReader = new FrameAssembler3(ReferencedBytes);
            videoReader.FrameReceived += OnNewRawVideoFrame;
        }

    /// <summary>
    /// Returns true only for the first packet or when secs is exactly one more than the previous
    /// value. For example, 10 then 11 gives true, while 10 then 12, or 10 then 10, restarts the
    /// player and gives false. The counter is updated in every case.
    /// </summary>
    protected bool IsNewSecond(int secs)
    {
        if (secNumber != null && secs - secNumber != 1)
        {
            secNumber = secs;
            InvokePlayerRestart();
            return false;
        }
        else
        {
            secNumber = secs;
            return true;
        }
    }

    /// <summary>
    /// Each loop pass consumes the front of rawData. The consuming step either moves BeginOffset to
    /// the next marker or sets Length to zero.
    /// </summary>
    protected virtual void OnNewDataStreamData(CustomHeaderBase header, ByteDataChunk rawData)
    {
        var cs = (FrameHeader2)header;
        var secs = cs.DeviceSecTimestamp;
        // After a time jump, any half-gathered frame is discarded rather than joined to data from
        // another second.
        if (!IsNewSecond(secs))
            ClearPreviousFrames();

        // A marker at the front closes the frame gathered so far. Otherwise the bytes are
        // continuation data for the current frame.
        while (rawData.Length > 0)
        {
            if (IsNewFrame(rawData))
            {
                if (currentFrameType != null)
                {
                    NaluToRawFrame();
                }

                // The type byte sits right after the 3-byte marker. Once the type byte has been
                // read, frameTypeOffset points at the type-specific header.
                var frameTypeOffset = rawData.BeginOffset + FrameMarker.Length;
                currentFrameType = (FrameType) rawData.Buffer[frameTypeOffset];
                frameTypeOffset ++;
                switch (currentFrameType)
                {
                    case FrameType.IFrame:
                    case FrameType.InformationFrame:
                    case FrameType.PFrame:
                        CopyData(rawData, frameTypeOffset);
                        break;

                    case FrameType.G711Frame:
                        GetFramePayloadOld(rawData, frameTypeOffset);
                        break;

                    case FrameType.ConventionalIFrame:
                        currentFrameType = FrameType.IFrame;
                        // The header read is moved back 17 bytes from the position after the type
                        // byte. Because the type has been rewritten to IFrame, CopyData reads a
                        // 12-byte TrueIFrameHeader there.
                        CopyData(rawData, frameTypeOffset - 17);
                        break;

                    case FrameType.ConventionalPFrame:
                        currentFrameType = FrameType.PFrame;
                        // The header read is moved back 9 bytes, and the 4-byte LengthHeader is
                        // read there.
                        CopyData(rawData, frameTypeOffset - 9);
                        break;

                    default:
                        Logger.Warn(string.Format("Invalid frame type - {0}", currentFrameType.Value));
                        // Bytes up to the next marker are queued and then discarded by
                        // ClearPreviousFrames, so an unknown frame never reaches a decoder.
                        SearchForFramePayloadAndSync(rawData, frameTypeOffset, frameTypeOffset);
                        ClearPreviousFrames();
                        break;
                }
            }
            else
            {
                // The search starts at BeginOffset. The front is known not to be a marker, so any
                // marker found lies further on.
                SearchForFramePayloadAndSync(rawData, rawData.BeginOffset, rawData.BeginOffset);
            }
        }

        // Called once for each packet, after the whole payload has been consumed.
        streamReader.OnDataProcessed();
    }

    /// <summary>
    /// curOfset is an absolute index into source.Buffer, pointing at the frame header. I-frames use
    /// the 12-byte header; P and information frames use the 4-byte one.
    /// </summary>
    private void CopyData(ByteDataChunk source, int curOfset)
    {
        int headerLength;

        byte [] headerData;
        long copiedBytes;
        int payloadLength;
        headerLength = currentFrameType == FrameType.IFrame ? TrueIFrameHeader.HeaderSize : LengthHeader.HeaderSize;

        var sourceLimit = source.BeginOffset + source.Length;
        // A negative offset can come from the conventional-frame back-off. Such a header, or one
        // running past the chunk end, is dropped.
        if (curOfset < 0 || curOfset + headerLength > sourceLimit)
        {
            DropInvalidFrame(source);
            return;
        }

        headerData = new byte[headerLength];
        Buffer.BlockCopy(source.Buffer, curOfset, headerData, 0, headerLength);
        if (currentFrameType == FrameType.IFrame)
        {
            var header = GetTrueIFrameHeader(headerData);
            payloadLength = header.PayloadLenght;
        }
        else
        {
            var header = new LengthHeader(headerData, bigEndianReader);
            payloadLength = header.PayloadLenght;
        }

        if (payloadLength < 0)
        {
            DropInvalidFrame(source);
            return;
        }
        // copiedBytes is the absolute index where the payload ends. For example, with BeginOffset
        // 0, Length 100, curOfset 4, a 4-byte header and payload length 50, the payload runs from
        // 8 to 58. It is computed in long so a large length cannot overflow.
        copiedBytes = (long)payloadLength + headerLength + curOfset;

        // Capping at the chunk end lets a payload longer than this packet take all remaining
        // bytes. The rest then arrives as continuation data in later packets.
        var copyBytesCount = (int)Math.Min(copiedBytes, sourceLimit);
        var copyOffset = curOfset + headerLength;
        SearchForFramePayloadAndSync(source, copyOffset, copyBytesCount);
    }

    private void DropInvalidFrame(ByteDataChunk source)
    {
        Logger.Warn(string.Format("Invalid frame header - {0}", currentFrameType));
        var sourceLimit = source.BeginOffset + source.Length;
        // Resyncing from just past the marker keeps the loop from finding the same marker at
        // BeginOffset again. The Min keeps the offset inside the chunk.
        var resyncOffset = Math.Min(source.BeginOffset + FrameMarker.Length, sourceLimit);
        SearchForFramePayloadAndSync(source, resyncOffset, resyncOffset);
        ClearPreviousFrames();
    }

    /// <summary>
    /// Reads the 4-byte ShortFrameHeader used for G.711 audio and then works like CopyData: it
    /// bounds-checks the header, rejects a negative length, and syncs on the payload end.
    /// </summary>
    protected void GetFramePayloadOld(ByteDataChunk source, int curOfset)
    {
        var headerLength = 4;
        var sourceLimit = source.BeginOffset + source.Length;
        if (curOfset < 0 || curOfset + headerLength > sourceLimit)
        {
            DropInvalidFrame(source);
            return;
        }

        var headerData = new byte [headerLength];
        Buffer.BlockCopy(source.Buffer, curOfset, headerData, 0, headerLength);
        var header = new ShortFrameHeader(headerData, bigEndianReader);
        if (header.PayloadLenght < 0)
        {
            DropInvalidFrame(source);
            return;
        }
        var copiedBytes = (long)header.PayloadLenght + headerLength + curOfset;
        
        var copyBytesCount = (int)Math.Min(copiedBytes, sourceLimit);
        var copyOffset = curOfset + headerLength;
        SearchForFramePayloadAndSync(source, copyOffset, copyBytesCount);
    }

    /// <summary>
    /// Appends source bytes from curOfset up to the next marker to chunkQueue. The marker search
    /// begins at copyBytesCount and does not look past the chunk end. With the earlier numbers and
    /// a marker at 70, bytes 8 to 70 are queued, BeginOffset becomes 70 and Length 30. With no
    /// marker, everything from curOfset to the end is queued and Length becomes 0. Any bytes
    /// between the payload end and the marker are queued as well.
    /// </summary>
    protected void SearchForFramePayloadAndSync(ByteDataChunk source, int curOfset, int copyBytesCount)
    {
        
        var CopyLimit = source.BeginOffset + source.Length;
        var limantedBytesToCope = CopyLimit - copyBytesCount;
        var offset = ByteSequenceSearch.IndexOfSequence(source.Buffer, FrameMarker, copyBytesCount, limantedBytesToCope);
        if (offset == -1)
        {
            var lenght = CopyLimit - curOfset;
            chunkQueue.Append(source.Buffer, curOfset, lenght);
            source.Length = 0;
        }
        else
        {
            var length = offset - curOfset;
            chunkQueue.Append(source.Buffer, curOfset, length);
            source.Length = CopyLimit - offset;
            source.BeginOffset = offset;
        }
    }

    protected virtual TrueIFrameHeader GetTrueIFrameHeader(byte[] data)
    {
        var hs = new TrueIFrameHeader(data, bigEndianReader);
        return hs;
    }


    protected static readonly byte[] FrameMarker = new byte[] {0x00, 0x00, 0x01};
    protected static bool IsNewFrame(ByteDataChunk source)
    {
        // True when the 3 bytes at BeginOffset equal FrameMarker.
        var state = ByteSequenceSearch.MatchesAt(source.Buffer, source.BeginOffset, FrameMarker.Length, FrameMarker, 0, FrameMarker.Length);
        return state;
    }

    protected void NaluToRawFrame()
    {
        // Information frames, and G.711 data while sound is off, are taken here but not submitted
        // anywhere.
        var itemData = chunkQueue.GetChunk();

        if (currentFrameType == FrameType.IFrame || currentFrameType == FrameType.PFrame)
        {
            videoReader.Submit(itemData, true, frameContext);                
        }
        else if (conParams.IsSoundOn && currentFrameType == FrameType.G711Frame)
        {
            soundReader.AddSoundData(itemData, audioFormat);
        }

    }

    private void ClearPreviousFrames()
    {
        // Clearing the type stops the next marker from submitting the discarded partial frame.
        currentFrameType = null;
        chunkQueue.Clear();
        videoReader.Flush();
    }

}

/// <summary>
/// Заголовок пакета
/// </summary>
internal class FrameHeader2 : CustomHeaderBase
{
    public override int MinRecievedBytes
    {
        // A packet is parsed only once a full PackedFrameHeader has been received.
        get { return header.UnmanagedSize; }
    }

    public override byte[] Signature
    {
        get { return signature; }
    }

    public override bool IsCorrect()
    {
        // Accepts every header; the only check is the signature match.
        return true;
    }

    public bool HasExtraFlag { get { return hasExtraFlag; } }
    public int DeviceSecTimestamp
    {
        get { return deviceSecTimestamp; }
        private set { deviceSecTimestamp = value; }
    }

    protected override void _Initialize(byte[] b, int c)
    {
        var data = header.Deserialize(b, c, header.UnmanagedSize);
        HeaderLength = header.UnmanagedSize;
        // The FrameChecksum field is used as the payload length, so PacketLength covers the header
        // plus that many bytes.
        PayloadLength = data.FrameChecksum;
        PacketLength = HeaderLength + PayloadLength;
        DeviceSecTimestamp = data.DeviceSecTimestamp;
        // Bit 8 (value 256) of the FrameWidth field carries the flag.
        hasExtraFlag = (data.FrameWidth & 256) != 0;
    }

    private readonly StructureDeserializer<PackedFrameHeader>
        header = new StructureDeserializer<PackedFrameHeader>();

    private static readonly byte[] signature = new byte[] {0xff, 0x01};
    private bool hasExtraFlag;
    private int deviceSecTimestamp;
} // end of class FrameHeader2


/// <summary>
/// Структура заголовка аудиоданных
/// </summary>
public class ShortFrameHeader
{
    public ShortFrameHeader(byte[] b, BigEndianReader bitTools)
    {
        Type = b[0];
        Subtype = b[1];
        // The length is a big-endian 16-bit value at bytes 2 and 3. A negative result makes the
        // caller drop the frame.
        PayloadLenght = ((IIntReader)bitTools).ReadInt16(b, 2);
    }

    public const int HeaderSize = 4;
    public byte Type;
    public byte Subtype;
    // длина payload
    public int PayloadLenght;
}

/// <summary>
/// Структура заголовка кадра
/// </summary>
public class TrueIFrameHeader
{
    /// <summary>
    /// Layout: kind, channel, two single bytes scaled by 8, a packed date and time at bytes 4 to 7,
    /// and a big-endian 32-bit payload length at bytes 8 to 11.
    /// </summary>
    public TrueIFrameHeader(byte[] b, BigEndianReader bitTools)
    {
        Kind = b[0];
        Channel = b[1];
        Hours = b[2] * 8;
        Minutes = b[3] * 8;
        Timestamp = ParseDeviceDateTime(b, 4, bitTools);
        PayloadLenght = ((IIntReader)bitTools).ReadInt32(b, 8);
    }

    /// <summary>
    /// Unpacks a big-endian 32-bit value: seconds in bits 0 to 5, minute in bits 6 to 11, hour in
    /// bits 12 to 16, day in bits 17 to 21, month in bits 22 to 25, and year offset in bits 26 to
    /// 31.
    /// </summary>
    public static DateTime ParseDeviceDateTime(byte[] b, int offset, BigEndianReader bitTools)
    {
        var value = ((IIntReader)bitTools).ReadInt32(b, offset);
        var second = value & 63;
        var minute = (value & 4032) >> 6;
        var hour = (value & 126976) >> 12;
        var day = (value & 4063232) >> 17;
        var month = (value & 62914560) >> 22;
        // The long mask keeps only bits 26 to 31 even when value is negative, so the year offset
        // is 0 to 63 and the year 2000 to 2063.
        var year = ((value & 4227858432L) >> 26) + 2000L;
        try
        {
            return new DateTime((int)year, month, day, hour, minute, second, DateTimeKind.Local);
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Временная метка кадра некорректна");
            // Impossible field combinations, such as month 0 or day 0, make DateTime throw. They
            // are logged and returned as MinValue, so parsing of the header continues.
            return DateTime.MinValue;
        }
    }

    public const int HeaderSize = 12;

    public byte Kind;
    public byte Channel;
    public int Hours;
    public int Minutes;
    public DateTime Timestamp;
    public int PayloadLenght;
}

/// <summary>
/// Структура заголовка кадра
/// </summary>
public class LengthHeader
{
    public LengthHeader(byte[] b, BigEndianReader bitTools)
    {
        // Only a big-endian 32-bit payload length; used for P and information frames.
        PayloadLenght = ((IIntReader)bitTools).ReadInt32(b, 0);
    }

    public const int HeaderSize = 4;
    public int PayloadLenght;
}

/// <summary>
/// Имена команд
/// </summary>
public class CommandNames
{
    public const string ClaimCommand = "Claim";
    public const string StartCommand = "Start";
    public const string PauseCommand = "Pause";
    public const string LocateCommand = "Locate";
    public const string ContinueCommand = "Continue";
}

/// <summary>
/// Константы
/// </summary>
public class TimeCodeConstants
{
    public const int MarkerCodeA = 1424;
    public const int MarkerCodeB = 1420;
    public const int MarkerCodeC = 1440;
}

class ProtocolStreamReader : SmartSocket
{
    public ProtocolStreamReader(NetworkStream stream, int position = 0)
        : base(stream, position)
  {
  }

    /// <summary>
    /// Reads header-sized blocks and skips them until one whose FrameHeight field equals
    /// packetType. Only header bytes are read while skipping.
    /// </summary>
    public string GetSocket(Int32 packetType)
    {
        PackedFrameHeader primHeader;
        do
        {
            StreamIo.ReadFromStream(_stream, _buffer, 0, _headerDeserializer.UnmanagedSize);
            primHeader = _headerDeserializer.Deserialize(_buffer);
        }
        while (primHeader.FrameHeight != packetType);

        if (primHeader.FrameType != 0x01ff)
            throw new ProtocolValidationException("Получен неверный заголовок от устройства");

        if (primHeader.FrameChecksum < 0)
            throw new ProtocolValidationException("Получен неверный размер пакета");

        // The buffer only grows, and it is reused for later replies.
        if (_buffer.Length < primHeader.FrameChecksum)
            _buffer = new byte[primHeader.FrameChecksum];

        StreamIo.ReadFromStream(_stream, _buffer, 0, 
                                                    primHeader.FrameChecksum);

        // Only the FrameChecksum bytes just read are decoded, so leftover bytes from a larger
        // earlier reply are ignored.
        var str = Encoding.ASCII.GetString(_buffer, 0, primHeader.FrameChecksum);
        LogResponse(str);
        return str;
    }
}
