/*
 * Reads a multipart HTTP stream one part at a time and extracts G.711 audio from it. In each part
 * it looks for BoundaryMarker and pushes the bytes after the marker's header into the block
 * reader. Whenever the reader hands back an array, that array becomes an A-law sound frame, which
 * is stamped and pushed as a secondary frame. The read loop has no normal exit and ends only
 * through an exception.
 */
using System.Threading;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames.Sound;
using Basic.Device.CameraService;
using MultipartParser = HeaderedBodyReader;
using FrameSequencer = LegacyFrameProvider;
using G711Reader = FixedBlockBuffer;

public abstract class G711AudioSubStream : CommonCameraStream
{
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

			if (_refByteArrayFromHTTP == null)
			{
				throw new SubStreamException("Парсер возвратил пустой массив.");
			}

			OnFrame(_refByteArrayFromHTTP);
		}
	}

	private void OnFrame(byte[] part)
	{
		if ((part == null) || (part.Length == 0))
			return;

		int markerIndex = ByteSearch.IndexOf(part, BoundaryMarker, 0, part.Length);
		if (markerIndex >= 0)
		{
			// Audio starts HeaderOffset + 2 bytes after the marker's first byte and runs to the
			// end of the part. With the marker at index 100 and HeaderOffset 16, the copy starts
			// at 118 and takes part.Length - 118 bytes.
			byte[] samples = G711Reader.Push(part, markerIndex + (this.HeaderOffset + 2),
				(part.Length - markerIndex) - (HeaderOffset + 2));
			if (samples == null)
				return;
			// The audio segment is A-law; the reader's µ-law granularity is the one both G.711 laws
			// share.
			RawSoundFrame rawSoundFrame = new RawG711AFrame(memoryManager.CreateReferencedBytesFrom(samples));
			FrameSequencer.StampFrame(rawSoundFrame);
			PushSecondaryFrame(rawSoundFrame);
		}
	}
}
