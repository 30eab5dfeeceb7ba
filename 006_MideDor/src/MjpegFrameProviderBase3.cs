/*
 * Hooks an MJPEG assembler, built with the inherited memory manager, to a handler that stamps each
 * completed frame and pushes it. Opening a stream only assigns new session and stream identifiers,
 * zeroes the start and end ticks and returns true.
 */
using Gardalor.RealTimeFrameProviding;
using System;
using Gardalor.Frames.Video;
using Gardalor.Config;

public abstract class MjpegFrameProviderBase3 : LegacyFrameProvider {
    protected MjpegFrameAssembler mjpegAssembler; 

    public MjpegFrameProviderBase3(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams) { 
        mjpegAssembler = new MjpegFrameAssembler(memoryManager);
        mjpegAssembler.FrameReceived += OnMjpegFrameReceived;
    }

    protected override bool OpenStream(System.Threading.CancellationToken cancellationToken) {        
        sessionId = Guid.NewGuid();
        startTicks = 0;
        streamId = Guid.NewGuid();
        endTicks = 0;
        return true; 
    }    

    protected void OnMjpegFrameReceived(RawMJPEGFrame frame) {
        LegacyFrameProvider.StampFrame(frame);
        base.PushFrame(frame);
    }
}
