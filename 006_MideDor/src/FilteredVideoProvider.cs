/*
 * Pulls an H.264 stream over HTTP from the camera path /image1 or /image2 and feeds every chunk to
 * a SeiFilter, which assembles frames, drops SEI units and passes each finished frame to
 * PushFrame. The constructor derives the host, port and path. CreateRtpParser cuts the response
 * stream at H.264 start codes, and PlaybackLoop reads those chunks until its token is cancelled.
 */
using System.Globalization;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Parsing.TransportLevel.Pattern;
using Basic.Utils.Network;
using System.Threading;

/// <summary>
/// Поставщик кадров, пропускающий поток через фильтр SEI-блоков.
/// </summary>
public class FilteredVideoProvider : HttpStreamSourceBase
{
    private FrameAssembler3 _videoFrameDecoder;

    private readonly IFrameContext _MessageProtocol = new H264VideoCodec(false);

    public FilteredVideoProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        // The host falls back to the whole address string and the port to "80" when the address
        // has no such part.
        ipAddress = AddressParser.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        port = int.Parse(AddressParser.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        auxiliaryText = "/image" + (subParams.StreamType == Gardalor.StreamTypes.Multicast ? 1 : 2).ToString(CultureInfo.InvariantCulture);
        ContentBase = string.Format("http://{0}:{1}{2}", ipAddress, port, auxiliaryText);
    }

    #region Переопределения

    protected override void PlaybackLoop(CancellationToken token)
    {
        // A new filter is built on each call of PlaybackLoop, so every run starts with an empty
        // assembler and one FrameDecoded subscription.
        _videoFrameDecoder = new SeiFilter(memoryManager);
        _videoFrameDecoder.FrameReceived += new System.Action<Gardalor.Frames.Video.RawVideoFrame>(PushFrame);
        var reader = frameAssembler.CreateParser<PatternParser2>(frameSource);
        // Опрос камеры до остановки
        while (!token.IsCancellationRequested)
        {
            var packet = reader.ReadChunk(token);
            // Each chunk goes to the filter together with the one shared H.264 codec context held
            // in _MessageProtocol.
            _videoFrameDecoder.Submit(packet, false, _MessageProtocol);
        }
    }

    protected override ChunkParser CreateRtpParser()
    {
        return new BorderPatternMatcher(responseStream,
            H264FrameBuilder.StartCode,
            H264FrameBuilder.StartCode,
            (IncomingBorder)1);
    }
    #endregion Переопределения
}
