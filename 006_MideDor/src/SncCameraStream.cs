using System.Threading;

using Basic.Parsing.TransportLevel;
using Basic.Parsing.TransportLevel.Pattern;
using Basic.Data;

using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames.Sound;
using Gardalor.Config;
using Basic.Utils.Network;
using Basic.Device.CameraService;
using EncoderSettings = VideoCodec2;
using NalUnitValidator = H264VideoCodec;
using SeiFilteringParser = SeiFilter;
using ChunkForwarder = PlainVideoCodec;
using MediaReader = LegacyHttpParser;
using ChunkReader2 = PatternParser2;
using AudioSampleSettings = G711UCodec;
using AdpcmDecoder = G726Codec;
using IChunkSource = ParserParameters;
using BorderPattern = PatternParser3;

/// <summary>
/// 006 MacroscopPlugin30 maps it to the SNC type's video and sound of both streams, H.264 and MJPEG alike. The same
/// vendor's HTTP streams (H264CameraStream's "/h264", MjpegJpegCameraStream's "/mjpeg", "audioin=on" with the sound,
/// "speed" when the frame rate is the server's) on the same bases' parsing: the multipart parts by their content type
/// (JpegStreamBase, SoundAndVideoStreamBase with sound), H.264 without sound cut at its start codes
/// (SoundAndVideoStreamBase).
/// </summary>
public class SncCameraStream : CommonCameraStream
{
    private readonly bool _isMjpeg;
    private readonly EncoderSettings _h264Codec;
    private readonly EncoderSettings _jpegCodec = new ChunkForwarder();
    private ArchiveFrameDecoder _jpegParser;
    private ArchiveFrameDecoder _h264Parser;
    private SoundDepacketizer _audioParser;

    public SncCameraStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        _isMjpeg = subParams.StreamFormat == VideoStreamFormats.MJpeg;
        _h264Codec = new NalUnitValidator(GetAdditionalParam("usenalunitvalidation", false));
        _address = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        controlPort = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        _pathTail = _isMjpeg ? "/mjpeg" : "/h264";
        var getParams = new System.Collections.Specialized.NameValueCollection();
        if (conParams.IsSoundOn)
            getParams.Add("audioin", "on");
        if (!subParams.IsUsingCamFrameRateSetting)
            getParams.Add("speed", subParams.LiveFrameRate.ToString());
        _queryUrl = string.Format("http://{0}:{1}{2}{3}", _address, controlPort, _pathTail, QueryStringHelper.BuildQueryString(getParams) ?? "");
    }

    protected override string GetAuthenticationToken()
    {
        return null;
    }

    protected override string GetRequestPayload()
    {
        return null;
    }

    protected override void LoopBody(CancellationToken cancellationToken)
    {
        _jpegParser = new ArchiveFrameDecoder(memoryManager);
        _jpegParser.FrameReceived += PushFrame;
        _h264Parser = new SeiFilteringParser(memoryManager);
        _h264Parser.FrameReceived += PushFrame;
        _audioParser = new SoundDepacketizer(memoryManager);
        _audioParser.FrameReceived += PushSecondaryFrame;

        if (!_isMjpeg && !conParams.IsSoundOn)
        {
            var response = frameAssembler.CreateParser<ChunkReader2>(frameSource);
            while (!cancellationToken.IsCancellationRequested)
                PushH264(response.ReadChunk(cancellationToken));
            return;
        }

        var resp = new MediaReader(stream);
        while (!isRunning && !cancellationToken.IsCancellationRequested)
        {
            var bdc = resp.ReadChunk(cancellationToken);
            if (resp.ContentType.Contains("jpeg") || resp.ContentType.Contains("image"))
            {
                _jpegParser.Submit(bdc, true, _jpegCodec);
            }
            else if (resp.ContentType.Contains("video") || resp.ContentType.Contains("h264"))
            {
                PushH264(bdc);
            }
            else if (resp.ContentType.Contains("audio"))
            {
                if (resp.ContentType.Contains("PCMU"))
                {
                    _audioParser.PushPayload(bdc, new AudioSampleSettings());
                }
                else if (resp.ContentType.Contains("adpcm"))
                {
                    string dataRate = ResponseParser.GetFieldValue(resp.ContentType, "audio", new char[] { '/' }, new char[] { 'k' });
                    _audioParser.PushPayload(bdc, new AdpcmDecoder((int.Parse(dataRate) * 1000), GBitOrder.Msb, 8000));
                }
                else
                {
                    throw new SubStreamException("Unknown audio codec " + resp.ContentType);
                }
            }
        }
    }

    protected override IChunkSource CreateRtpParser()
    {
        if (_isMjpeg || conParams.IsSoundOn)
            return base.CreateRtpParser();
        var startCode = new byte[] { 0, 0, 1 };
        return new BorderPattern(this.stream, startCode, startCode, IncomingBorder.First);
    }

    private void PushH264(ByteDataChunk dataChunk)
    {
        using (IReferencedBytes bytes = memoryManager.CreateReferencedBytes(dataChunk.Length + 1))
        {
            bytes.Buffer[bytes.Offset] = 0;
            System.Buffer.BlockCopy(dataChunk.Buffer, dataChunk.BeginOffset, bytes.Buffer, bytes.Offset + 1, dataChunk.Length);
            _h264Parser.Submit(bytes.Buffer, bytes.Offset, bytes.Length, true, _h264Codec);
        }
    }
}
