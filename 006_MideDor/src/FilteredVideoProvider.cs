using System.Globalization;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Parsing.TransportLevel.Pattern;
using Basic.Utils.Network;

/// <summary>
/// Поставщик кадров, пропускающий поток через фильтр SEI-блоков.
/// </summary>
public class FilteredVideoProvider : BaseFrameProvider
{
    private FrameAssembler3 _videoFrameDecoder;

    private readonly IFrameContext _MessageProtocol = new H264VideoCodec(false);

    public FilteredVideoProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        Host = NetworkAddressHelper.ParseAddress(conParams.Address, AddressPart.Host, conParams.Address);
        Port = int.Parse(NetworkAddressHelper.ParseAddress(conParams.Address, AddressPart.Port, "80"));
        // Multicast streams are read from /image1 and all others from /image2. InvariantCulture
        // keeps the digit independent of culture.
        Path = "/image" + (subParams.StreamType == StreamTypes.Multicast ? 1 : 2).ToString(CultureInfo.InvariantCulture);
        ContentBase = string.Format("http://{0}:{1}{2}", Host, Port, Path);
    }

    #region Переопределения

    protected override void RunReceiveLoop()
    {
        // A new filter is built on each call of RunReceiveLoop, so every run starts with an empty
        // assembler and one FrameDecoded subscription.
        _videoFrameDecoder = new SeiFilter(ReferencedBytes);
        _videoFrameDecoder.FrameReceived += OnFrameDecoded;
        var reader = ServiceLocator.CreateBorderReader<IChunkSource>(StreamSource);
        // Бесконечный опрос камеры
        while (true)
        {
            var packet = reader.ReadPacket();
            _videoFrameDecoder.Submit(packet, false, _MessageProtocol);
        }
    }

    protected override ChunkParser CreateParser()
    {
        // The same boundary marker opens and closes each part.
        return new BorderPatternMatcher(TextEncoding,
            Delimiters.Boundary,
            Delimiters.Boundary,
            (IncomingBorder)1);
    }
    #endregion Переопределения
}
