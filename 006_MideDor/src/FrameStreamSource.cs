/*
 * Connects to a camera, receives raw byte chunks, assembles them into video frames and publishes
 * each frame, throttled to the camera's reported frame rate when one is available. TryStart must
 * run first, since it creates the client that WireHandlers and StopStream use. Chunks flow from
 * the client into the assembler, whose FrameReceived event drives publishing.
 */
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Поток для камер PCD4K
/// </summary>
public abstract class FrameStreamSource : FrameProviderBase9
{
    CameraClient _client;
    FramePacer _pacer;
    FrameAssembler3 _assembler;
    readonly IFrameContext _context = new H264VideoCodec(false);

    public FrameStreamSource(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool TryStart()
    {
        // Channel numbers 0 and 1 both map to index 0; otherwise one is subtracted, so 3 becomes
        // 2.
        int channel = conParams.ChannelNum == 0 ? 0 : conParams.ChannelNum - 1;
        _client = new CameraClient(
            CameraCredentials, Host, Port, subParams.StreamType, conParams.IsNarrow, channel, conParams.IsIpv6Enabled, false);
        if (!_client.Connect())
            return false;
        int? fps = _client.GetFps();
        // When no rate is reported, _pacer stays null and frames are published without waiting.
        if (fps != null)
        {
            // Integer division gives milliseconds per frame, so 25 fps becomes 40 and 30 fps
            // becomes 33.
            int interval = 1000 / fps.Value;
            _pacer = new FramePacer(interval);
            Logger.Info(string.Format("FPS: {0}", fps.Value));
        }
        else
        {
            Logger.Info("Не удалось получить значение FPS");
        }
        return true;
    }

    protected override void StopStream()
    {
        if (_client != null)
        {
            _client.Disconnect();
            _client = null;
        }
    }

    protected override void WireHandlers()
    {
        _assembler = new FrameAssembler3(ReferencedBytes);
        // The handler is attached before receiving starts, so the first chunks already produce
        // published frames.
        _assembler.FrameReceived += OnFrameReceived;
        _client.StartReceiving(OnChunkReceived);
    }

    /// <summary>
    /// Обработчик необработанного кадра
    /// </summary>
    protected void OnChunkReceived(Basic.Data.ByteDataChunk b)
    {
        // A null or empty chunk flushes whatever the assembler has buffered instead of submitting
        // it.
        if (b == null || b.Length <= 0)
        {
            _assembler.Flush();
            return;
        }

        _assembler.Submit(b, true, _context);
    }

    /// <summary>
    /// Обработчик обработанного (декодированного) кадра
    /// </summary>
    protected void OnFrameReceived(Gardalor.Frames.Video.RawVideoFrame b)
    {
        if (_pacer != null)
        {
            // не передаем кадры слишком часто, если камера выдает больше FPS
            _pacer.Wait();
        }
        PublishFrame(b);
    }
}
