/*
 * Reads MJPEG frames from the HTTP response stream until cancellation is requested. Each frame
 * that starts like a JPEG is handed to the base class as a raw frame.
 */
using Gardalor.RealTimeFrameProviding;
using System.Threading;
using Basic.Device.CameraService;
using Gardalor.Frames.Video;

public abstract class MjpegSubStreamBase3 : HttpStreamSourceBase
{
	public MjpegSubStreamBase3(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
	{

	}

	protected override void PlaybackLoop(CancellationToken token)
	{
    var reader = new HeaderedBodyReader(responseStream);

    while (!token.IsCancellationRequested)
    {
      var frameBytes = reader.TakeFrame();

      // A null or empty frame ends playback by throwing SubStreamException, instead of looping on
      // with nothing to process.
      if (frameBytes == null || frameBytes.Length == 0)
        throw new SubStreamException("ZalraRex_Mjpeg_SubStream. Парсер возвратил пустой массив.");

      ProcessFrame(frameBytes);
    }
	}

  private void ProcessFrame(byte[] frameBytes)
  {
    if (frameBytes == null || frameBytes.Length == 0)
      return;

    // 0xFF 0xD8 is the JPEG start-of-image marker, and buffers without it are dropped without any
    // error.
    if (frameBytes.Length >= 2 && frameBytes[0] == 0xff && frameBytes[1] == 0xd8)
    {
      var frame = new RawMJPEGFrame();

      LegacyFrameProvider.StampFrame(frame);

      // The frame is stamped first, then its bytes are wrapped through memoryManager before it is
      // pushed.
      frame.UndecodedRefData = memoryManager.CreateReferencedBytesFrom(frameBytes);

      base.PushFrame(frame);
    }
  }
}
