/*
 * Reads JPEG frames from the HTTP response with ContentLengthReader until cancellation is
 * requested. Only buffers that begin with the JPEG start-of-image marker FF D8 are stamped as raw
 * MJPEG frames and pushed on; other buffers are dropped. A null read ends playback with an
 * exception.
 */
using Gardalor.RealTimeFrameProviding;

using System.Threading;

using Gardalor.Frames.Video;

using Gardalor.Frames;



public abstract class MjpegStreamProvider : HttpGetFrameProvider
{
	public MjpegStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{
	}

	protected override void PlaybackLoop(CancellationToken b)
	{
		ContentLengthReader grkJPGPParser = new ContentLengthReader(ResponseStream);
		while (!b.IsCancellationRequested)
		{
			byte[] array = grkJPGPParser.ReadFrame();
			if (array == null)
			{
				throw new Basic.Device.CameraService.SubStreamException("Парсер возвратил пустой массив.");
			}
			ProcessFrame(array);
		}
	}

	private void ProcessFrame(byte[] b)
	{
		if (b != null && b.Length != 0 && b[0] == byte.MaxValue && b[1] == 216)
		{
			RawMJPEGFrame rawMJPEGFrame = new RawMJPEGFrame();
			LegacyFrameProvider.StampFrame(rawMJPEGFrame);
			rawMJPEGFrame.UndecodedRefData = memoryManager.CreateReferencedBytesFrom(b);
			PushFrame(rawMJPEGFrame);
		}
	}
}
