/*
 * Abstract stream session that reads the camera's tagged HTTP stream and passes the video to
 * FrameSink. A derived Prepare fills in host, port and ContentBase, then calls this Prepare. This
 * Prepare optionally starts camera motion detection, pushes two fixed header units, and connects
 * an HttpMjpegReader. StartReading then blocks in the reader, which calls the four handlers below
 * by tag. Video chunks are split into frames. Packet headers are kept in LatestPacket. Motion
 * chunks go to the motion monitor. Audio is only checked for emptiness.
 */
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Novus.Models.Video;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;

public abstract class VideoFrameStream : CameraStreamBase
{
	protected HttpMjpegReader Reader;

	protected AudioPacketHeader2 LatestPacket;

	protected byte[] FrameStartMarker;

	protected MotionDetectMonitor Motion;

	private bool isMotionDetectStarted;

	public VideoFrameStream(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{
		FrameStartMarker = new byte[3] { 0, 0, 1 };
	}

	protected override bool Prepare(CancellationToken b)
	{
		base.Prepare(b);
		if (conParams.IsCamMDEnabled)
		{
			Motion = new MotionDetectMonitor(Credentials2, host, port, base.OnMotionDetected, base.OnMotionLost);
			isMotionDetectStarted = Motion.Start();
			// A failed motion-detect start fails the whole Prepare before any data is pushed.
			if (!isMotionDetectStarted)
			{
				return false;
			}
		}
		byte[] array = new byte[5] { 0, 0, 1, 176, 1 };
		byte[] array2 = new byte[5] { 0, 0, 1, 181, 9 };
		// These two units share FrameTimestamp with later frames and are pushed before the reader
		// connects, so they precede all camera data.
		FrameSink.PushFrame(array, 0, array.Length, StreamId, ref FrameTimestamp);
		FrameSink.PushFrame(array2, 0, array2.Length, StreamId, ref FrameTimestamp);
		if (conParams.IsSoundOn)
		{
			// Tags 1, 3 and 2 are routed to OnVideoData. With sound on, audio tags are routed as
			// well.
			Reader = new HttpMjpegReader(Credentials2, host, port, ContentBase, conParams.IsNarrow, VdgStreamType.VideoAndAudio, new byte[3] { 1, 3, 2 });
		}
		else
		{
			Reader = new HttpMjpegReader(Credentials2, host, port, ContentBase, conParams.IsNarrow, VdgStreamType.VideoOnly, new byte[3] { 1, 3, 2 });
		}
		return Reader.Connect();
	}

	protected override void ReleaseReader()
	{
		try
		{
			if (Reader != null)
			{
				Reader.Disconnect();
				Reader = null;
			}
		}
		catch (Exception)
		{
			// Reader is cleared before the rethrow so that a later release does not call
			// Disconnect on the same reader again.
			Reader = null;
			throw;
		}
	}

	protected override void StartReading(CancellationToken b)
	{
		Reader.StartReceiving(OnVideoData, OnAudioData, OnPacketHeader, OnMotionData, b);
	}

	private void OnVideoData(byte[] b)
	{
		if (b == null || b.Length == 0)
		{
			throw new Exception("Парсер возвратил пустой массив");
		}
		// One chunk can hold several frames. It is cut at each H265 frame start, and each
		// non-empty piece is pushed separately.
		List<byte[]> list = FrameSplitter.Split(b, FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.H265));
		if (list.Count <= 0)
		{
			return;
		}
		foreach (byte[] item in list)
		{
			if (item != null && item.Length != 0)
			{
				FrameSink.PushFrame(item, 0, item.Length, StreamId, ref FrameTimestamp);
			}
		}
	}

	private void OnAudioData(byte[] b)
	{
		if (b == null || b.Length == 0)
		{
			throw new Exception("Парсер возвратил пустой массив");
		}
	}

	private void OnPacketHeader(byte[] b)
	{
		if (b == null || b.Length == 0)
		{
			throw new Exception("Парсер возвратил пустой массив");
		}
		LatestPacket = new AudioPacketHeader2(b, 0, b.Length);
	}

	private void OnMotionData(byte[] b)
	{
		// The enabled check comes before the empty check, so motion chunks are dropped silently
		// while detection is off or failed to start.
		if (!conParams.IsCamMDEnabled || !isMotionDetectStarted)
		{
			return;
		}
		if (b == null || b.Length == 0)
		{
			throw new Exception("Парсер возвратил пустой массив");
		}
		TrackHeader md = new TrackHeader(b, 0, b.Length);
		Motion.ReportMotionState(md);
	}
}
