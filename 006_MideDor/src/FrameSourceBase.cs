/*
 * Receives an H.264 stream over a VdgStreamReceiver and hands each video packet to a decoder,
 * whose finished frames go to PushFrame. OpenStream builds and connects the receiver from
 * ipAddress, port and auxiliaryLabel. PlaybackLoop creates the decoder and starts the receive
 * callbacks, and ClearSources cancels and drops the receiver. All three share the receiver field,
 * so OpenStream must have run before PlaybackLoop uses it.
 */
using System;
using System.Threading;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Caldabex.Models.Caldabex_xxx.Video;
using Basic.Data;

/// <summary>
/// Base for H.264 HTTP sources: subclasses must fill ipAddress, port and auxiliaryLabel before calling
/// OpenStream here.
/// </summary>
public abstract class FrameSourceBase : CameraStreamBase
{
    /// <summary>
    /// Created once in the constructor and reused for every packet submitted to the decoder.
    /// </summary>
    private readonly VideoCodec2 _blockLengthChecker;
  	private VideoStreamDecoder _videoArea;
  	protected VdgStreamReceiver StreamReceiver;
	protected ExtendedFrameHeader Channel;

  public FrameSourceBase(ConnectionParameters conParams, SubStreamParameters subParams) :
  base(conParams, subParams)
  {
		//NET-3: Флаг функции корректировки кадра по данным длины NAL-юнита
		bool useNalunitValidation = GetAdditionalParam("usenalunitvalidation", false);
		_blockLengthChecker = new H264VideoCodec(useNalunitValidation);
  }

protected override bool OpenStream(CancellationToken ct)
	{
		// The two branches differ only in the stream type, chosen by IsSoundOn, and the result of
		// Connect is returned unchanged.
		if (conParams.IsSoundOn)
			StreamReceiver = new VdgStreamReceiver(Credentials, ipAddress, port, auxiliaryLabel, conParams.IsNarrow, VdgStreamType.VideoAndAudio, new byte[] {1, 3, 2});
		else
			StreamReceiver = new VdgStreamReceiver(Credentials, ipAddress, port, auxiliaryLabel, conParams.IsNarrow, VdgStreamType.VideoOnly, new byte[] {1, 3, 2});

		return StreamReceiver.Connect();
	}

	protected override void ClearSources()
	{
		try
		{
			// The field ends up null whether Cancel returns or throws, so a later call never
			// cancels the same receiver again, and the exception is still rethrown.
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
	  // A fresh decoder is built for each loop, and its handler is attached before StartReceiving
	  // so the first decoded frame already reaches PushFrame.
	  _videoArea = new VideoStreamDecoder(memoryManager);


	  _videoArea.FrameReceived += PushFrame;
		
		StreamReceiver.StartReceiving(PacketReceived, SizeReceived, HeaderReceived, TickReceived, cts);
	}

	void PacketReceived(byte[] chunk)
	{
		_videoArea.Submit(chunk, true, _blockLengthChecker);
	}

	void SizeReceived(byte[] chunk)
	{

	}

	void HeaderReceived(byte[] chunk)
	{

	}

  void TickReceived(byte[] chunk)
	{
     var isCamMDEnabled=conParams.IsCamMDEnabled;
	}
}
