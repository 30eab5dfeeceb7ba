/*
 * Reads a multipart HTTP stream one part at a time and turns each part that begins like a JPEG
 * image into an MJPEG frame, which is stamped and pushed as a primary frame. Other parts are
 * dropped, and a null or empty part ends the loop with SubStreamException.
 */
using System.Threading;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.CameraService;
using MultipartParser = HeaderedBodyReader;
using FrameSequencer = LegacyFrameProvider;

public abstract class JpegSubStream : CommonCameraStream
{
	public JpegSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{
	}

	protected override void LoopBody(CancellationToken cancellationToken)
	{
		MultipartParser parser = new MultipartParser(stream);

		while (true)
		{
			byte[] _refByteArrayFromHTTP = parser.TakeFrame();

			if (_refByteArrayFromHTTP == null || _refByteArrayFromHTTP.Length == 0)
			{
				throw new SubStreamException("Mobotix_Mjpeg_SubStream. Парсер возвратил пустой массив.");
			}

			OnFrame(_refByteArrayFromHTTP);
		}
	}

	private void OnFrame(byte[] b)
	{
		if ((b == null) || (b.Length == 0))
			return;

		// 0xFF 0xD8 is the JPEG start-of-image marker.
		if (b.Length >= 2 && b[0] == 0xFF && b[1] == 0xD8)
		{
			RawMJPEGFrame frame = new RawMJPEGFrame();
			FrameSequencer.StampFrame(frame);
			frame.UndecodedRefData = memoryManager.CreateReferencedBytesFrom(b);
			PushFrame(frame);
		}
	}
}
