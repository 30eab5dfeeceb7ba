using System;

/// <summary>
/// Owns the H.264 assembler and turns each completed frame into both a published raw frame and a
/// video event.
/// </summary>
public abstract class H264FrameProviderBase3 : FrameProviderBase3 {
    protected H264FrameParser3 Assembler = new H264FrameParser3();
    public H264FrameProviderBase3(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) : base(conParams, subParams) {
        Assembler.FrameReceived = new H264FrameParser3.FrameReceivedHandler(OnH264FrameReceived);
    }
    protected void OnH264FrameReceived(Gardalor.Frames.Video.RawH264Frame frame) {
        FrameProviderBase3.PublishRawFrame(frame);
        base.PushFrame(frame);
    }
    /// <summary>
    /// A fresh session gets new stream ids and zeroed timestamps, so frames from a previous
    /// connection are not continued.
    /// </summary>
    protected override bool OpenStream(System.Threading.CancellationToken token) {
        Assembler.ClearSpecInitData();
        StreamId = Guid.NewGuid();
        FrameTimestamp = 0;
        MetadataStreamId = Guid.NewGuid();
        MetadataTimestamp = 0;
        return true;
    }
}
