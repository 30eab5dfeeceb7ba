/*
 * Connects a StreamClient and turns the chunks it delivers into frames through a FrameAssembler3
 * that uses an H264VideoCodec context. Open creates and connects the client from Host and Port,
 * and SetupPipeline then subscribes OnFrameReceived and registers the chunk handlers. Close
 * disconnects and clears the client, and subclasses may override both chunk callbacks.
 */
using System;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;

public abstract class DualChannelStreamBase : FrameProviderBase9 {
    private FrameAssembler3 _frameAssembler;
    protected StreamClient    _client;
    private readonly IFrameContext _frameContext = new H264VideoCodec(false);
    
    public DualChannelStreamBase(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool Open() {
        _client = new StreamClient(Host, Port, Port, conParams.IsNarrow, CameraCredentials, 2, conParams.Id, conParams.IsIpv6Enabled);
        return _client.Connect();
    }

    protected override void Close() {
        try {
            if (_client != null) {
                _client.Disconnect();
                _client = null;
            }
        } catch (Exception) {
            // The field is nulled even when Disconnect throws, so a later Close does not
            // disconnect again.
            _client = null;
            throw;
        }
    }

    protected override void SetupPipeline() {
        _frameAssembler = new FrameAssembler3(ReferencedBytes);
        _frameAssembler.FrameReceived += OnFrameReceived;
        _client.SetHandlers(OnChunkReceived, OnChunkIgnored);
    }

    protected virtual void OnChunkReceived(ByteDataChunk b) {
        _frameAssembler.Submit(b, true, _frameContext);
    }

    /// <summary>
    /// Chunks the client reports as ignored are dropped here unless a subclass overrides this.
    /// </summary>
    protected virtual void OnChunkIgnored(ByteDataChunk b) {

    }
}
