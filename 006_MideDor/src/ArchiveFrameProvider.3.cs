/*
 * Plays a recorded time range from the camera as an MJPEG HTTP stream and turns it into timed
 * video frames. StartPlayback connects, reads parsed chunks until the stream ends and passes each
 * to the base class's video assembler. Frames come back through OnVideoFrame, get synthetic
 * timestamps and go to the pacer. StartPlayback blocks until the stream ends.
 */
using System;
using System.Net;
using Gardalor;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic;
using Basic.Data;
using Basic.Diagnostics;
using Basic.Device.CameraService;
using Basic.Exceptions;
using Basic.Streaming;
using Basic.Web;

[Obsolete("Пока не используется, т.к. камеры не шлют временные метки кадров")]
internal class ArchiveFrameProvider : FrameProviderBase6
{
	/// <summary>
	/// Used as the spacing between synthetic timestamps: 1000/30 ms, about thirty frames per
	/// second.
	/// </summary>
	private const double FrameIntervalMs = 33.333333333333336;

	private DateTime currentTimeStamp;

	private DateTime? stopTime;

	public ArchiveFrameProvider(ConnectionParameters conParams, ArchiveSubStreamParameters subParams, IBytesMemoryManager bytesMemoryManager)
		: base(conParams, subParams, bytesMemoryManager)
	{
	}

	protected override void OnVideoFrame(RawVideoFrame b)
	{
		((RawFrame)b).TimeStamp = currentTimeStamp;
		// Timestamps depend only on frame order, not arrival time: a start T gives T, T+33.3 ms,
		// T+66.7 ms.
		currentTimeStamp = currentTimeStamp.AddMilliseconds(33.333333333333336);
		speedControl.EnqueueFrame((RawFrame)b);
	}

	public override void StartPlayback(ArchivePlaybackRequest b)
	{
		string host = NetworkAddressHelper.GetHost(ConParams.Address);
		int port = NetworkAddressHelper.GetPort(ConParams.Address, 80);
		// Times use the round-trip "o" format; a null StopTime formats as an empty string, leaving
		// stoptime= blank.
		MjpegStreamReader obj = new MjpegStreamReader(host, port, $"/axis-cgi/record/play.cgi?recordingid={b.RecordingId}&mediatype=video&rate=max&starttime={b.StartTime:o}&stoptime={b.StopTime:o}", new NetworkCredential(ConParams.Login, ConParams.Password), (MjpegRequest)null, ConParams.IsIpv6Enabled);
		IDisposable responseStream = null;
		try
		{
			obj.Connect();
			// Set before any chunk is read, so the first assembled frame is stamped with the
			// requested start time.
			currentTimeStamp = b.StartTime;
			stopTime = b.StopTime;
			ChunkReader httpOut = new ChunkReader();
			var stream = obj.GetResponseStream();
			responseStream = stream as IDisposable;
			FrameParser httpIn = new FrameParser(stream, obj.GetContentType(), new ParserOptions());
			((IParserInitializer)httpOut).InitializeParameters((ChunkParser)httpIn);
			ByteChunkQueue output = new ByteChunkQueue();
			while (true)
			{
				ByteDataChunk byteDataChunk = ((IChunkSource)httpOut).ReadChunk();
				// A null chunk means the response is exhausted and ends playback.
				if (byteDataChunk == null)
				{
					break;
				}
				// Assembled frames arrive synchronously or later through OnVideoFrame, subscribed
				// in the base constructor.
				videoFrameSource.ProcessChunk(byteDataChunk, true, output);
			}
		}
		finally
		{
			// Runs even when Connect or parsing throws; the stream is disposed before the reader
			// that produced it.
			responseStream?.Dispose();
			(obj as IDisposable)?.Dispose();
		}
	}

	public override void StopPlayback()
	{
	}
}
