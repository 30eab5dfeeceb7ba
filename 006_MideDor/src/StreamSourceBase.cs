/*
 * Receives a stream over a VdgStreamReceiver and feeds each packet to a decoder, which passes
 * finished frames to PushFrame. It works like FrameSourceBase, but with a fixed PlainVideoCodec
 * and no constructor option. OpenStream must create and connect the receiver before PlaybackLoop
 * uses it, and ClearSources cancels and clears it.
 */
using System;
using System.Threading;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Caldabex.Models.Caldabex_xxx.Video;
using Basic.Data;

public abstract class StreamSourceBase : CameraStreamBase
{
	private VideoStreamDecoder _videoArea;
	protected VdgStreamReceiver StreamReceiver;
	/// <summary>
	/// One codec instance, created with the object, is used for every submitted packet.
	/// </summary>
	private readonly VideoCodec2 _blockLengthChecker = new PlainVideoCodec();

	public StreamSourceBase(ConnectionParameters conParams, SubStreamParameters subParams) :
		base(conParams, subParams)
	{
	}

	protected override bool OpenStream(CancellationToken ct)
	{
		// The branches differ only in the stream type, chosen by IsSoundOn.
		if (conParams.IsSoundOn)
			StreamReceiver = new VdgStreamReceiver(Credentials, ipAddress, port, auxiliaryLabel, conParams.IsNarrow, VdgStreamType.VideoAndAudio, new byte[] {4});
		else
			StreamReceiver = new VdgStreamReceiver(Credentials, ipAddress, port, auxiliaryLabel, conParams.IsNarrow, VdgStreamType.VideoOnly, new byte[] {4});

		return StreamReceiver.Connect();
	}

	protected override void ClearSources()
	{
		try
		{
			// StreamReceiver ends up null whether Cancel returns or throws, and the exception is
			// rethrown.
			if (StreamReceiver != null)
			{
				StreamReceiver.Cancel();
				StreamReceiver = null;
			}
		}
		catch (Exception)
		{
			StreamReceiver = null;
			throw;
		}
	}

	protected override void PlaybackLoop(CancellationToken cts)
	{
		// The FrameReceived handler is attached before receiving starts, so every decoded frame
		// reaches PushFrame.
		_videoArea = new VideoStreamDecoder(memoryManager);

		_videoArea.FrameReceived += PushFrame;

		StreamReceiver.StartReceiving(PacketReceived, AudioReceived, InfoReceived, TickReceived, cts);
	}

	void PacketReceived(byte[] chunk)
	{
		_videoArea.Submit(chunk, true, _blockLengthChecker);
	}

	void AudioReceived(byte[] chunk)
	{
	}

	void InfoReceived(byte[] chunk)
	{
	}

	void TickReceived(byte[] chunk)
	{
		var isCamMDEnabled = conParams.IsCamMDEnabled;
	}
}
