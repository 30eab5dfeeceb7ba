/*
 * Turns payload pieces into raw video frames, picking a path from the runtime type of the
 * CameraSettings passed with each call. The H.264, chunked MPEG4 and stream MPEG4 paths create
 * their assembler or reader on the first call and seed it with the codec's extra data, so later
 * calls reuse that state. MJPEG payloads become frames directly. Finished frames go through
 * RaiseFrameReceived, which stamps them and invokes FrameReceived inside the AddData or Flush
 * call.
 */
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using System;
using Basic.Data;
using Basic.Exceptions;
using Gardalor.Frames;
using Gardalor.Frames.Video;

/// <summary>
/// Не потокобезопасный класс.
/// </summary>
public class VideoStreamDecoder
{
	/// <summary>
	/// Each of these is null until the first AddData call for its codec type creates it.
	/// </summary>
	private H264FrameAssembler h264Assembler;
	private MjpegFrameAssembler mpeg4Assembler;
	private ByteStreamFilter streamFilter;
	private ByteBufferReaderBase mpeg4Reader;
	private ChecksumCalculator checksumCalculator;
	private bool isInitialized;
	private readonly FrameSink frameSink;
	protected IBytesMemoryManager memoryManager;
	/// <summary>
	/// Handlers run on the thread that calls AddData or Flush, once per finished frame.
	/// </summary>
	public Action<RawVideoFrame> FrameReceived;

	public VideoStreamDecoder(IBytesMemoryManager bytesMemoryManager)
	{
		memoryManager = bytesMemoryManager;
	}

	/// <summary>
	/// Добавить данные для дальнейшего формирования фрейма.
	/// </summary>
	public void AddData(byte[] payload, bool isFrameEnd, CameraSettings codec)
	{
		if (payload == null)
			throw new ArgumentNullException("payload");
		AddData(payload, 0, payload.Length, isFrameEnd, codec);
	}

	/// <summary>
	/// Добавить данные для дальнейшего формирования фрейма.
	/// </summary>
	public void AddData(ByteDataChunk byteDataChunk, bool isFrameEnd, CameraSettings codec)
	{
		if (byteDataChunk == null)
			throw new ArgumentNullException("byteDataChunk");
		AddData(byteDataChunk.Buffer, byteDataChunk.BeginOffset, byteDataChunk.Length, isFrameEnd, codec);
	}

	/// <summary>
	/// Добавить данные для дальнейшего формирования фрейма.
	/// </summary>
	public void AddData(IReferencedBytes referencedBytes, bool isFrameEnd, CameraSettings codec)
	{
		if (referencedBytes == null)
			throw new ArgumentNullException("referencedBytes");
		AddData(referencedBytes.Buffer, referencedBytes.Offset, referencedBytes.Length, isFrameEnd, codec);
	}

	/// <summary>
	/// Сбросить состояние объекта к начальному.
	/// </summary>
	public void Reset()
	{
		// Because of the else-if chain, only the first created path in the order H.264, chunked
		// MPEG4, stream MPEG4 is reset. If none has been created, nothing happens, and
		// streamFilter is left as it is.
		if (h264Assembler != null)
		{
			h264Assembler.Reset();
		}
		else if (mpeg4Assembler != null)
		{
			mpeg4Assembler.Reset();
		}
		else if (mpeg4Reader != null)
		{
			checksumCalculator.Reset();
			mpeg4Reader.Reset();
		}
	}

	/// <summary>
	/// Перед отправкой фрейма поступившие из сети данные можно модифицировать. Например: расшифровать.
	/// Параметры функции идентичны параметрам метода добавления новых данных в буфер.
	/// </summary>
	protected virtual bool PreprocessMjpegData(byte[] payload, int offset, int length)
	{
		return true;
	}

	/// <summary>
	///  Перед отправкой фрейма поступившие из сети данные можно модифицировать. Например: расшифровать.
	///  Параметры функции идентичны параметрам метода добавления новых данных в буфер.
	/// </summary>
	protected virtual bool PreprocessH264Data(byte[] payload, int offset, int length)
	{
		// Passed to the H.264 assembler as its NalFilter when that assembler is created.
		return true;
	}

	/// <summary>
	/// Перед отправкой фрейма поступившие из сети данные можно модифицировать. Например: расшифровать.
	/// Параметры функции идентичны параметрам метода добавления новых данных в буфер.
	/// </summary>
	protected virtual bool PreprocessMpeg4Data(byte[] payload, int offset, int length)
	{
		// Returning false makes OnMpeg4Data drop the piece before the reader sees it.
		return true;
	}

	/// <summary>
	/// Переопредялемый метод для создания объекта-сеттера по отправке H.264 фрейма.
	/// </summary>
	protected virtual H264FrameAssembler CreateH264Assembler()
	{
		return new H264FrameAssembler(memoryManager, null);
	}

	/// <summary>
	/// Переопредялемый метод для создания объекта-сеттера по отправке MPEG4 фрейма.
	/// </summary>
	protected virtual MjpegFrameAssembler CreateMpeg4Assembler()
	{
		return new MjpegFrameAssembler(memoryManager);
	}

	/// <summary>
	/// Переопредялемый метод для создания объекта-сеттера по отправке MPEG4 фрейма.
	/// </summary>
	protected virtual ByteBufferReaderBase CreateMpeg4Reader()
	{
		return new ByteBufferReaderBase(memoryManager);
	}

	/// <summary>
	/// Called back by streamFilter.Feed; the reader returns null until it has a whole frame, so a
	/// call may emit nothing.
	/// </summary>
	private void OnMpeg4Data(byte[] payload, int offset, int msgLength)
	{
		if (!PreprocessMpeg4Data(payload, offset, msgLength))
			return;
		RawMPEG4Frame rawFrame = mpeg4Reader.ProcessData(payload, offset, msgLength);
		if (rawFrame != null)
			RaiseFrameReceived(rawFrame);
	}

	/// <summary>
	/// Добавить данные для дальнейшего формирования фрейма.
	/// </summary>
	public void AddData(byte[] payload, int offset, int length, bool isFrameEnd, CameraSettings codec)
	{
		if (payload == null)
			throw new ArgumentNullException("payload");

		if (codec == null)
			throw new ArgumentNullException("codec");

		// A null payload or codec throws before any state changes. The type checks run in this
		// order and the first match wins; a settings type matching none throws
		// UnsupportedException.
		NalUnitValidator h264Codec = codec as NalUnitValidator;
		if (h264Codec != null)
		{
			ProcessH264(payload, offset, length, isFrameEnd, h264Codec);
			return;
		}

		ChunkBuffer chunkCodec = codec as ChunkBuffer;
		if (chunkCodec != null)
		{
			ProcessMpeg4Chunk(payload, offset, length, chunkCodec);
			return;
		}

		ChunkSink streamCodec = codec as ChunkSink;
		if (streamCodec != null)
		{
			ProcessMpeg4Stream(payload, offset, length, isFrameEnd, streamCodec);
			return;
		}

		FrameBuffer6 mjpegCodec = codec as FrameBuffer6;
		if (mjpegCodec != null)
		{
			ProcessMjpeg(payload, offset, length);
			return;
		}

		throw new UnsupportedException("Неподдерживаемый видео кодек");
	}

	private void ProcessMjpeg(byte[] payload, int offset, int length)
	{
		// Each MJPEG payload is taken as one whole frame via the memory manager's
		// CreateReferencedBytesFrom; isFrameEnd is not used and no state is kept.
		var frame = new RawMJPEGFrame(memoryManager.CreateReferencedBytesFrom(payload, offset, length));
		RaiseFrameReceived(frame);
	}

	private void ProcessMpeg4Stream(byte[] payload, int offset, int length, bool isFrameEnd, ChunkSink codec)
	{
		if (mpeg4Reader == null)
		{
			streamFilter = new ByteStreamFilter();
			mpeg4Reader = CreateMpeg4Reader();
			checksumCalculator = new ChecksumCalculator(10);

			// Extra data is fed through the filter before any payload, so the reader sees it
			// first; it is fed only once, on the first call.
			if (codec.ExtraData != null)
			{
				((IChunkFeeder)streamFilter).Feed(OnMpeg4Data, codec.ExtraData, 0, codec.ExtraData.Length);
			}
		}

		// Pieces accumulate in checksumCalculator, and only a call with isFrameEnd sends the
		// gathered chunk through the filter to OnMpeg4Data, so an unterminated frame stays
		// buffered.
		checksumCalculator.Append(payload, offset, length);
		if (isFrameEnd)
		{
			ByteDataChunk chunk = checksumCalculator.GetChunk();
			((IChunkFeeder)streamFilter).Feed(OnMpeg4Data, chunk.Buffer, chunk.BeginOffset, chunk.Length);
		}

	}

	private void ProcessMpeg4Chunk(byte[] payload, int offset, int length, ChunkBuffer codec)
	{
		if (mpeg4Assembler == null)
		{
			mpeg4Assembler = CreateMpeg4Assembler();
			// Config and extra info come only from the codec of the first call, since the
			// assembler is never recreated.
			mpeg4Assembler.SetConfig(codec.Config);
			mpeg4Assembler.SetExtraInfo(codec.ExtraInfo);
			mpeg4Assembler.FrameReady = (MjpegFrameAssembler.FrameReadyHandler)Delegate.Combine(mpeg4Assembler.FrameReady, new MjpegFrameAssembler.FrameReadyHandler(RaiseFrameReceived));
		}

		mpeg4Assembler.ProcessData(payload, offset, length);
	}

	private void ProcessH264(byte[] payload, int offset, int length, bool isFrameEnd, NalUnitValidator codec)
	{
		if (h264Assembler == null)
		{
			h264Assembler = CreateH264Assembler();
			h264Assembler.NalFilter = new Func<byte[], int, int, bool>(PreprocessH264Data);

			CodecExtraData extraData = codec.ExtraData;
			if (extraData != null)
			{
				// A parameter set starting with the start code prefix is passed without it: with
				// prefix length p and set length n, the NAL starts at offset p with length n minus
				// p; otherwise a non-empty set is passed whole.
				if (ByteSearch.StartsWith(extraData.GetSps(), 0, extraData.GetSps().Length, H264FrameAssembler.StartCodePrefix))
				{
					h264Assembler.ProcessSingleNal(extraData.GetSps(), H264FrameAssembler.StartCodePrefix.Length, extraData.GetSps().Length - H264FrameAssembler.StartCodePrefix.Length);
				}
				else if (extraData.GetSps().Length > 0)
				{
					h264Assembler.ProcessSingleNal(extraData.GetSps(), 0, extraData.GetSps().Length);
				}

				if (ByteSearch.StartsWith(extraData.GetPps(), 0, extraData.GetPps().Length, H264FrameAssembler.StartCodePrefix))
				{
					h264Assembler.ProcessSingleNal(extraData.GetPps(), H264FrameAssembler.StartCodePrefix.Length, extraData.GetPps().Length - H264FrameAssembler.StartCodePrefix.Length);
				}
				else if (extraData.GetPps().Length > 0)
				{
					h264Assembler.ProcessSingleNal(extraData.GetPps(), 0, extraData.GetPps().Length);
				}
			}
		}

		h264Assembler.PushRtpPayload(payload, offset, length);

		// A frame is requested when the caller marks the end or the assembler reports a fragment
		// end; GetNextFrame can still return null.
		if (isFrameEnd || h264Assembler.IsFragmentEnd)
		{
			RawH264Frame frame = h264Assembler.GetNextFrame();
			if (frame != null)
			{
				RaiseFrameReceived(frame);
			}
		}

	}

	/// <summary>
	/// Only the H.264 path is flushed; bytes buffered for the stream MPEG4 path wait for a call
	/// with isFrameEnd.
	/// </summary>
	public void Flush()
	{
		if (h264Assembler != null)
		{
			RawH264Frame rawFrame = h264Assembler.GetNextFrame();
			if (rawFrame != null)
				RaiseFrameReceived(rawFrame);
		}
	}

	protected void RaiseFrameReceived(RawVideoFrame frame)
	{
		// The timestamp is overwritten with the UTC time of emission. The delegate is copied to a
		// local so that a concurrent unsubscribe cannot null it between the check and the call.
		frame.TimeStamp = DateTime.UtcNow;
		Action<RawVideoFrame> frameReceivedHandler = FrameReceived;
		if (frameReceivedHandler != null)
			frameReceivedHandler(frame);
	}
}
