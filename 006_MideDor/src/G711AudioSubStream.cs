using System.Threading;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames.Sound;
using Basic.Device.CameraService;
using MultipartParser = HeaderedBodyReader;
using FrameSequencer = LegacyFrameProvider;
using G711Reader = FixedBlockBuffer;

public abstract class G711AudioSubStream : CommonCameraStream
{
	/// <summary>
	/// Each part carries audio after the marker FF D9 FF ED. The payload starts 18 bytes past the
	/// marker: HeaderOffset plus 2.
	/// </summary>
	protected G711Reader G711Reader =
		new G711Reader(RawG711UFrame.Granularity());

	protected int HeaderOffset = 16;
	protected byte[] BoundaryMarker = new byte[] { 0xFF, 0xD9, 0xFF, 0xED };

	public G711AudioSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{
	}

	protected override void LoopBody(CancellationToken cancellationToken)
	{
		MultipartParser parser = new MultipartParser(stream);

		while (true)
		{
			byte[] _refByteArrayFromHTTP = parser.TakeFrame();

			// Unlike the JPEG loop, an empty part is passed through here and is ignored inside
			// OnFrame.
			if (_refByteArrayFromHTTP == null)
			{
				throw new SubStreamException("Парсер возвратил пустой массив.");
			}

			OnFrame(_refByteArrayFromHTTP);
		}
	}

	private void OnFrame(byte[] b)
	{
		if ((b == null) || (b.Length == 0))
			return;

		int num1 = ByteSearch.IndexOf(b, BoundaryMarker, 0, b.Length);
		if (num1 >= 0)
		{
			// Example: a 400-byte part with the marker at 100 gives a payload from offset 118 with
			// length 282.
			byte[] numArray1 = G711Reader.Push(b, num1 + (this.HeaderOffset + 2),
				(b.Length - num1) - (HeaderOffset + 2));
			if (numArray1 == null)
				return;
			// The frame is created as the A-law type even though the reader was sized with the
			// µ-law frame granularity.
			RawSoundFrame rawSoundFrame = new RawG711AFrame(memoryManager.CreateReferencedBytesFrom(numArray1));
			FrameSequencer.StampFrame(rawSoundFrame);
			PushSecondaryFrame(rawSoundFrame);
		}
	}
}
