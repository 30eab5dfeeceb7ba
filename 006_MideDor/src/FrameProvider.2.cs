/*
 * Turns a packetised archive stream into video and G711 sound frames. ResetState opens an
 * ArchiveSource, and StartStreaming then creates the consumers and starts reading FrameHeader
 * packets. Each packet reaches OnFrameReceived, which checks counter continuity and scans the
 * payload for the 00 00 01 marker followed by a type byte. Bytes collect in FrameBuffer until the
 * next marker, when the finished frame goes to the video or sound consumer. ContinueReading then
 * requests the next packet.
 */
using Gardalor.Frames.Exceptions;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Disposing;
using Basic.Parsing.TransportLevel.Custom;
using System.Net.Sockets;
using System;

internal class FrameProvider : BaseStreamProvider 
{
	#region private: Fields
	protected static readonly byte[] FrameStartMarker = new byte[] { 0x0, 0x0, 0x1 };
	protected FrameDispatcher2 VideoStream;
	protected SoundStream SoundStream;

	protected ArchiveSource ArchiveSource;
	protected FrameType? CurrentFrameType;
	/// <summary>
	/// Holds the counter of the last packet; it is null after a reset, so the first packet always
	/// counts as continuous.
	/// </summary>
	private int? _lastPacketCounter;

	protected readonly FrameBuffer FrameBuffer = new FrameBuffer(10);
	private readonly IFrameClock _frameClock = new FrameClock();
	private readonly IBufferPool _bufferPool = new BufferPool();
	private readonly IHeaderReader _headerReader = new IHeaderReader();
	#endregion

	#region public: Items
	/// <summary>
	/// These are the type byte values that follow the start marker; any other value makes
	/// OnFrameReceived throw.
	/// </summary>
	public enum FrameType
	{
		IFrame = 0xFC,
		PFrame = 0xFD,
		G711Frame = 0xFA,
	}
	#endregion

	#region public: Constructors
	public FrameProvider(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{
	}

	public FrameProvider(ConnectionParameters conParams, ArchiveSubStreamParameters archiveSubParams)
		: base(conParams, archiveSubParams)
	{
	}
	#endregion

	#region BaseStreamProvider
	/// <summary>
	/// The counter is cleared before a fresh source is opened, so a reconnect is not reported as
	/// packet loss.
	/// </summary>
	protected override bool ResetState()
	{
		_lastPacketCounter = null;
		CreateArchiveSource();

		ArchiveSource.Open();
		return true;
	}

	protected virtual void CreateArchiveSource()
	{
		ArchiveSource = new ArchiveSource(ConParams, SubParams);
	}

	protected override void ReleaseArchiveSource()
	{
		if (ArchiveSource != null)
		{
			ArchiveSource.Close();
			ArchiveSource = null;
		}
	}

	protected override FrameReaderBase CreateFrameReader()
	{
		// Needs ResetState to have run first, because the reader wraps the stream of the source it
		// created.
		return new StreamFrameReader(ArchiveSource.DataStream, null);
	}

	protected override void StartStreaming()
	{
		FrameBuffer.Clear();
		CreateVideoStream();

		if (conParams.IsSoundOn)
		{
			SoundStream = new SoundStream(ReferencedBytes);
			SoundStream.FrameReady += OnSoundFrame;
		}

		ArchiveSource.StartReading<FrameHeader>(OnFrameReceived);
	}

	protected virtual void CreateVideoStream()
	{
		VideoStream = new FrameDispatcher2(ReferencedBytes);
		VideoStream.FrameReady += OnVideoFrame;
	}
	#endregion
	#region private: Methods

	/// <summary>
	/// Example: last counter 7 and new 8 returns true; new 10 reports loss, stores 10 and returns
	/// false, so a following 11 is continuous again.
	/// </summary>
	protected bool IsSequenceContinuous(int packCounter)
	{
		if (_lastPacketCounter != null)
		{
			if (packCounter - _lastPacketCounter != 1)
			{
				_lastPacketCounter = packCounter;
				ReportPacketLoss();
				return false;
			}
		}
		_lastPacketCounter = packCounter;
		return true;
	}
	#endregion
	#region protected: Methods

	protected virtual void OnFrameReceived(CustomHeaderBase arg1, ByteDataChunk chunk)
	{
		FrameHeader hd = (FrameHeader)arg1;
		int len = hd.PacketCounter;

		// After a gap, the partial frame and the current type are dropped, so bytes up to the next
		// marker are discarded instead of merged with older data.
		if (!IsSequenceContinuous(len))
		{
			CurrentFrameType = null;
			FrameBuffer.Clear();
			VideoStream.Clear();
		}
		// Each pass consumes bytes up to the next marker or the chunk's end, so the loop ends when
		// the packet is used up; a frame can span several packets.
		while (chunk.Length > 0)
		{
			if (IsFrameStart(chunk))
			{
				// A new marker closes the frame collected so far; nothing is sent before the first
				// typed frame.
				if (CurrentFrameType != null)
					SendFrameToConsumers();

				var pos = chunk.BeginOffset + FrameStartMarker.Length;
				EnsureAvailable(chunk, pos, 1);
				CurrentFrameType = (FrameType)chunk.Buffer[pos++];
				switch (CurrentFrameType)
				{
					case FrameType.IFrame:
					case FrameType.PFrame:
						ReadVideoFrame(chunk, pos);
						break;

					case FrameType.G711Frame:
						ReadG711Frame(chunk, pos);
						break;

					default:
						throw new ArgumentException("Некорректный тип кадра - " + CurrentFrameType);
				}
			}
			else
			{
				// Bytes not starting with a marker continue the current frame: start and end at
				// the offset append everything up to the next marker.
				ConsumeChunk(chunk, chunk.BeginOffset, chunk.BeginOffset);
				// With no known type, the appended bytes belong to no frame and are thrown away.
				if (CurrentFrameType == null)
					FrameBuffer.Clear();
			}
		}
		ArchiveSource.ContinueReading();
	}

	/// <summary>
	/// I-frames carry a 12-byte header read as VideoFrameHeader, and P-frames a 4-byte
	/// PayloadHeader2. packLength is an absolute index: pos 4, an I-frame and payload 1000 give
	/// 1016. The header bytes are skipped, not appended.
	/// </summary>
	private void ReadVideoFrame(ByteDataChunk chunk, int pos)
	{
		int v1kHdrLen = CurrentFrameType == FrameType.IFrame ? 12 : 4;
		EnsureAvailable(chunk, pos, v1kHdrLen);
		byte[] buf = new byte[v1kHdrLen];
		Buffer.BlockCopy(chunk.Buffer, pos, buf, 0, v1kHdrLen);
		int packLength;
		if (CurrentFrameType == FrameType.IFrame)
		{
			VideoFrameHeader headerV1 = CreateVideoHeader(buf);
			packLength = headerV1.PayloadLength + v1kHdrLen + pos;
		}
		else
		{
			PayloadHeader2 headerV1 = new PayloadHeader2(buf, _headerReader);
			packLength = headerV1.PayloadLength + v1kHdrLen + pos;
		}
		int max = chunk.BeginOffset + chunk.Length;
		int newpos = pos + v1kHdrLen;
		// The search for the next marker starts only after the declared payload, so 00 00 01
		// inside the payload is not taken as a frame start. If the payload runs past this chunk,
		// the search starts at the chunk's end.
		int end = Math.Max(newpos, Math.Min(packLength, max));
		ConsumeChunk(chunk, newpos, end);
	}

	/// <summary>
	/// Uses the same scheme as ReadVideoFrame, with a 4-byte SoundFrameHeader.
	/// </summary>
	protected void ReadG711Frame(ByteDataChunk chunk, int pos)
	{
		EnsureAvailable(chunk, pos, 4);
		var buf = new byte[4];
		Buffer.BlockCopy(chunk.Buffer, pos, buf, 0, 4);
		SoundFrameHeader headerV1 = new SoundFrameHeader(buf, _headerReader);
		int packLength = headerV1.PayloadLength + 4 + pos;
		int max = chunk.BeginOffset + chunk.Length;
		int newpos = pos + 4;
		int end = Math.Max(newpos, Math.Min(packLength, max));
		ConsumeChunk(chunk, newpos, end);
	}

	/// <summary>
	/// Throws if count bytes from pos fall outside the chunk's unread region; the long casts keep
	/// the sum from overflowing.
	/// </summary>
	private static void EnsureAvailable(ByteDataChunk chunk, int pos, int count)
	{
		if (pos < chunk.BeginOffset || (long)pos + count > (long)chunk.BeginOffset + chunk.Length)
			throw new ArgumentException("Некорректная длина кадра");
	}

	/// <summary>
	/// Appends bytes from start up to the next marker found at or after end, or up to the chunk's
	/// end. The chunk then begins at that marker, or is left empty.
	/// </summary>
	protected void ConsumeChunk(ByteDataChunk chunk, int start, int end)
	{
		int max = chunk.BeginOffset + chunk.Length;
		int rest = max - end;
		 int pos = ByteSequenceUtils.IndexOfSequence(chunk.Buffer, FrameStartMarker, end, rest);
		 if (pos == -1)
		 {
			var v = max - start;
			FrameBuffer.Append(chunk.Buffer, start, v);
			chunk.Length = 0;
		 }
		 else
		 {
			var v = pos - start;
			FrameBuffer.Append(chunk.Buffer, start, v);
			chunk.Length = max - pos;
			chunk.BeginOffset = pos;
		 }
   }

	protected virtual VideoFrameHeader CreateVideoHeader(byte[] buf)
	{
		VideoFrameHeader hd = new VideoFrameHeader(buf, _headerReader);
		return hd;
	}

	/// <summary>
	/// Returns true only when at least three unread bytes remain and they begin with the marker.
	/// </summary>
	protected static bool IsFrameStart(ByteDataChunk chunk)
	{
		return chunk.Length >= FrameStartMarker.Length
			&& ByteSequenceUtils.RegionEquals(chunk.Buffer, chunk.BeginOffset, FrameStartMarker.Length, FrameStartMarker, 0, FrameStartMarker.Length);
	}

	protected void SendFrameToConsumers()
	{
		var b = FrameBuffer.TakeChunk();
		switch (CurrentFrameType)
		{
			case FrameType.IFrame:
			case FrameType.PFrame:
				VideoStream.PushFrame(b, true, _frameClock);
				break;

			case FrameType.G711Frame:
				// SoundStream exists only when sound is on, so sound frames are pushed only then.
				if (conParams.IsSoundOn)
					SoundStream.PushFrame(b, _bufferPool);

				break;
		}
	}
	#endregion
}
