using Gardalor.RealTimeFrameProviding;
using System;
using Gardalor.Frames.Video;
using Gardalor.Config;

public abstract class MjpegFrameProviderBase3 : FrameProviderBase3 {
    protected MjpegFrameAssembler mjpegAssembler; 

    public MjpegFrameProviderBase3(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams) { 
        mjpegAssembler = new MjpegFrameAssembler(ReferencedBytesFactory);
        mjpegAssembler.FrameReady += OnMjpegFrameReceived;
    }

    protected override bool Connect(System.Threading.CancellationToken cancellationToken) {        
        StreamId = Guid.NewGuid();
        FrameTimestamp = 0;
        MetadataStreamId = Guid.NewGuid();
        MetadataTimestamp = 0;
        return true; 
    }    

    protected void OnMjpegFrameReceived(RawMJPEGFrame frame) {
        FrameProviderBase3.PublishRawFrame(frame);
        base.PushVideoFrame(frame);
    }
}
