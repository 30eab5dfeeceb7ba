using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Parsing.TransportLevel.Pattern;

/// <summary>
/// Базовый поставщик кадров из потока JPEG изображений.
/// </summary>
public abstract class JpegStreamProviderBase : BaseFrameProvider
{
    private FrameAssembler3 _videoFrameDecoder;

    private readonly IFrameContext _LowmjMessageProtocol = new PlainVideoCodec();

    public JpegStreamProviderBase(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
    }

    protected override void RunReceiveLoop()
    {
        // Created on each call of RunReceiveLoop, with a fresh FrameDecoded subscription.
        _videoFrameDecoder = new FrameAssembler3(ReferencedBytes);
        _videoFrameDecoder.FrameReceived += OnFrameDecoded;
        var reader = ServiceLocator.CreateBorderReader<IChunkSource>(StreamSource);
        // Бесконечный процесс опроса камеры.
        while (true)
        {
            var packet = reader.ReadPacket();
            ProcessPacket(packet);
        }
    }

    protected override ChunkParser CreateParser()
    {
        // FF D8 and FF D9 are the JPEG start-of-image and end-of-image markers, so each packet
        // spans one picture.
        var startMarker = new byte[] { 0xff, 0xd8 };
        var endMarker = new byte[] { 0xff, 0xd9 };
        return new BorderPatternMatcher(TextEncoding, startMarker, endMarker, IncomingBorder.TotalSearch);
    }

    private void ProcessPacket(ByteDataChunk packet)
    {
        // Null or empty packets are skipped rather than handed to the assembler.
        if (packet == null || packet.Length <= 0)
            return;
        _videoFrameDecoder.Submit(packet, true, _LowmjMessageProtocol);
    }
}
