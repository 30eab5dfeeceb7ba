/*
 * Provides a frame-provider base that assembles H.264 frames from RTP payloads. Each assembled
 * frame is published as raw and passed on as a video frame. Every OpenConnection clears the
 * assembler and starts fresh stream and metadata ids with zeroed timestamps.
 */
using System;
using Basic;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames;
using Gardalor.Frames.Video;

public abstract class RtspVideoProviderBase : FrameProviderBase3
{
    protected RtpPayloadAssembler PayloadAssembler = new RtpPayloadAssembler();

	public RtspVideoProviderBase(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
	{
		// Routes every frame the assembler completes through OnH264Frame.
		PayloadAssembler.OnH264Frame = new RtpPayloadAssembler.H264FrameHandler( OnH264Frame );
	}

    protected override bool OpenConnection(System.Threading.CancellationToken token)
    {
        // Resetting the assembler drops partial data from an earlier connection before new ids are
        // assigned.
        PayloadAssembler.Reset();
		StreamId = Guid.NewGuid();
        FrameTimestamp = 0;
		MetadataStreamId = Guid.NewGuid();
        MetadataTimestamp = 0;
        return true; 
	}

	protected void OnH264Frame(RawH264Frame frame)
	{
		FrameProviderBase3.PublishRawFrame( frame );
		base.OnVideoFrame( frame );
	}
}
