/*
 * Base video stream that sends each frame from its H264 extractor to PublishRawFrame and then
 * pushSubscriberData; Connect resets the extractor and starts new stream and metadata ids with
 * timestamps at zero.
 */
using System;
using System.Threading;

using Gardalor.Frames.Video;

public abstract class VideoCameraStream : FrameProviderBase3
{
	/// <summary>
	/// парсер H264
	/// </summary>
	protected H264FrameExtractor frameReceiver = new H264FrameExtractor();

	#region конструктор
	public VideoCameraStream( Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams )
		: base( conParams, subParams )
	{
		// Wired in the constructor, so frames the extractor raises during any later ProcessNalUnit
		// call reach HandleH264Frame.
		this.frameReceiver.FrameReceived = new H264FrameExtractor.FrameReceivedHandler( HandleH264Frame );
	}

	#endregion

	#region методы

	protected void HandleH264Frame( RawH264Frame frame )
	{
		PublishRawFrame( frame );
		base.pushSubscriberData( frame );
	}

	/// <summary>
	/// сбрасывает парсер и начинает новые потоки кадров и метаданных
	/// </summary>
	/// <returns></returns>
	protected override bool Connect( CancellationToken token )
	{
		frameReceiver.Reset();
		StreamId = Guid.NewGuid();
		FrameTimestamp = 0L;
		MetadataStreamId = Guid.NewGuid();
		MetadataTimestamp = 0L;
		return true;
	}
	#endregion

}
