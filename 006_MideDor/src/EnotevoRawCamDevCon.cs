/*
 * Two stream readers turn an HTTP feed from Aviosys devices into video frames. FrameStreamReader3
 * opens /GetData.cgi itself and splits the multipart response into chunks. It routes each chunk to
 * a frame source chosen by the byte at offset 14, and every source pushes its frames out through
 * PushFrame. VideoDataReader reads /vdata.v as packets whose 16-byte header Aviosys9360Header
 * decodes, and joins packet payloads until a packet flagged as the start of a frame arrives. Both
 * loops stop once cancellation is requested or isRunning becomes true.
 */
using System;
using System.Threading;
using Gardalor;
using Gardalor.Frames.Audio;
using Gardalor.Frames.Video;
using Gardalor.IpDevices;
using Gardalor.IpDevices.IO;
using Gardalor.RealTimeFrameProviding;
using Basic;
using Basic.Data;
using Basic.Device.Ptz;
using Basic.Parsing.TransportLevel.Custom;
using MideDor.DevCon.Aviosys.Models.Aviosys_9360;
// The names of the two Aviosys drivers' framework joined to the built classes doing that work (README).
using AlarmSession = HttpStreamClient;
using ArecontTransport = ParserConfigurationStore;
using ArecontRequestHeaders = HttpParserSettings;
using ChunkReader2 = HttpMultipartParser;
using HeaderChannel = SingleParser;
using FrameBuffer6 = PlainVideoCodec;
using ChecksumCalculator = ByteStreamBuffer;
using ActiPacketReader = CustomStreamParser;

internal class FrameStreamReader3 : CameraStreamBase {
    protected int lastByte;
    private const int CodecTypeOffset = 14;
    /// <summary>
    /// Created in OpenStream and closed in ClearSources; CreateRtpParser reads its response stream
    /// and headers, so OpenStream has to run before it.
    /// </summary>
    private AlarmSession _vPublisher;
    /// <summary>
    /// One codec instance is shared by every frame source, whatever codec byte a chunk carries.
    /// </summary>
    private readonly VideoCodec2 _videoCodec = new FrameBuffer6();
    public FrameStreamReader3(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams) {
    }
    protected override bool OpenStream(CancellationToken b) {
        // Called with 80 before ipAddress and port are read for the HTTP client below.
        base.SetServerAndPort(80);
        _vPublisher = new AlarmSession(this.ipAddress, this.port, "/GetData.cgi", new System.Net.NetworkCredential(conParams.Login, conParams.Password), ConnectionHelper.IsSecureConnectionEnabled(conParams), null, base.UsesIpv6);
        _vPublisher.Open();
        return true;
    }
    protected override void ClearSources() {
        _vPublisher.Close();
    }
    protected override TransportPattern CreateRtpParser() {
        return new ArecontTransport(_vPublisher.ResponseStream, _vPublisher.ResponseHeaders, new ArecontRequestHeaders());
    }
    protected override void PlaybackLoop(CancellationToken b) {
        var gatherer = frameAssembler.CreateParser<ChunkReader2>(frameSource);
        while (!b.IsCancellationRequested && !isRunning) {
            var chunk = gatherer.ReadChunk(b);
            // Each chunk must hold at least 15 bytes; chunks whose byte here is 3 all go to one
            // source, and the first chunk with 4 creates a second source.
            lastByte = chunk.Buffer[chunk.BeginOffset + CodecTypeOffset];
            var publishParser = GetFrameSource(lastByte);
            publishParser.Submit(chunk.Buffer, chunk.BeginOffset, chunk.Length, true, _videoCodec);
        }
    }
    // One frame source per value of the chunk's codec byte, made on first use, its frames handed on as the
    // stream's.
    private readonly System.Collections.Generic.Dictionary<int, VideoFrameSource> _frameSources = new System.Collections.Generic.Dictionary<int, VideoFrameSource>();
    private VideoFrameSource GetFrameSource(int codecType) {
        VideoFrameSource source;
        if (!_frameSources.TryGetValue(codecType, out source)) {
            source = new VideoFrameSource(memoryManager);
            // Every source feeds the same PushFrame, so routing separates the assembly state per
            // codec byte, not the output.
            source.FrameReceived += PushFrame;
            _frameSources[codecType] = source;
        }
        return source;
    }
}
/// <summary>
/// Decodes the 16-byte packet header: byte 4 gives the payload type, bit 6 of byte 9 the
/// frame-start flag, and bytes 5 to 7 the payload length.
/// </summary>
internal class Aviosys9360Header : CustomHeaderBase {
    private const int ResolutionIndex = 5;
    private const int RefreshRateIndex = 9;
    private const int PayloadIndex = 4;
    private const int MinReceivedLength = 16;
    public Aviosys_9360_PayloadType PayloadType;
    public override int MinRecievedBytes => MinReceivedLength;
    public override byte[] Signature => _signature;
    private readonly byte[] _signature = new byte[]{0, 0, 1, 165};
    private readonly PayloadLengthReader _lengthReader = new PayloadLengthReader();
    public override bool IsCorrect() {
        // Audio packets are rejected; every other payload type is accepted.
        return !(PayloadType == Aviosys_9360_PayloadType.Audio);
    }
    protected override void _Initialize(byte[] data, int offset) {
        IsFirstPacketInFrame = Convert.ToBoolean(data[offset + RefreshRateIndex] >> 6 & 1);
        PayloadType = (Aviosys_9360_PayloadType)data[offset + PayloadIndex];
        var payloadSize = _lengthReader.ReadUInt16(data, offset + 5);
        var payloadSizeLittle = data[offset + 5 + 2] << 16;
        // The two bytes read at offset 5 form the low 16 bits and byte 7 the bits above them, so a
        // read of 0x2000 with byte 7 equal to 0x01 gives a length of 0x12000.
        PayloadLength = payloadSize | payloadSizeLittle;
        // The header always counts as 16 bytes, so a packet spans its payload plus 16.
        HeaderLength = MinRecievedBytes;
        PacketLength = PayloadLength + HeaderLength;
    }
}
internal class VideoDataReader : ConnectionProviderBase {
    protected VideoFrameSource frameSource;
    private VideoCodec2 _videoCodec;
    private readonly ChecksumCalculator _arraysPool = new ChecksumCalculator(10);
    public VideoDataReader(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams) {
    }
    protected override void PlaybackLoop(CancellationToken b) {
        // base.frameSource is the base class's field, which this class's frameSource hides; the
        // parser reads from that one, while assembled frames go to the source created below.
        var gatherer = frameAssembler.CreateParser<HeaderChannel>(base.frameSource);
        frameSource = new VideoFrameSource(memoryManager);
        frameSource.FrameReceived += base.PushFrame;
        bool checkNalUnitValidation = base.GetAdditionalParam("usenalunitvalidation", false);
        _videoCodec = VideoCodec2.CreateVideoCodec(subParams.StreamFormat, checkNalUnitValidation, false);
        gatherer.InitializeHeader<Aviosys9360Header>();
        while (!isRunning && !b.IsCancellationRequested) {
            var response = gatherer.ReadPacket();
            // A frame is submitted only when the next frame begins: the bytes gathered from
            // earlier packets go out first, and then this packet's data is appended to start the
            // new frame.
            if (response.Header.IsFirstPacketInFrame) {
                var tempArray = _arraysPool.GetChunk();
                frameSource.Submit(tempArray, true, _videoCodec);
            }

            _arraysPool.Append(response.Data);
        }
    }

    protected override string GetMediaPath() {
        return "/vdata.v";
    }

    protected override TransportPattern CreateRtpParser() {
        return new ActiPacketReader(streamClient.ResponseStream, null);
    }
}
