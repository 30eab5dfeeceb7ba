/*
 * Connects to the camera's video over HTTP and turns incoming bytes into frames. DLinkStreamBase
 * asks the CGI client for a stream description, builds a path from it and opens the connection.
 * DLinkVideoStreamBase adds a codec context chosen by stream format and a frame assembler that
 * receives chunks through ProcessChunk. SequenceCheckedStream reads headered chunks and logs gaps
 * in frame sequence numbers, while RawFrameStream pulls chunks in a loop until a stop is
 * requested. DLinkAutoFormatStream first tries an H264 path built from the description and falls
 * back to a default path. DLinkFrameHeader parses picture fields from the header.
 */
using System;
using Gardalor.Config;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Exceptions;
using Basic.Parsing.TransportLevel.Custom;
using MideDor.DevCon.DLink.Models.DLink_NIPCA_Series.Video.Http;

/// <summary>
/// Видео приемник
/// </summary>
internal class DLinkAutoFormatStream : StreamProviderBase
{
	protected DLinkCgiClient cgiClient;

	public DLinkAutoFormatStream(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{
		cgiClient = new DLinkCgiClient(conParams);
	}
	protected override int GetStreamFormat()
	{
		return cgiClient.GetStreamFormat();
	}

	/// <summary>
	/// There are two attempts. The first builds an H264 path from the camera's description. If that
	/// throws, or the base connect reports failure, the second uses the client's default path for
	/// the stream type.
	/// </summary>
	protected override bool TryConnect()
	{
		SetDefaultPort(80);

		bool isSuccess;
		try
		{
			string cmd = cgiClient.GetStreamDescription();
			Path = cgiClient.BuildStreamFormat(cmd, @"H264", subParams.StreamType);
			isSuccess = base.TryConnect();
		}
		catch (OutOfMemoryException)
		{
			throw;
		}
		catch (Exception ex)
		{
			Logger.Error(ex , "Попытка подключения не удалась EEB0E752-A0A6-4B00-B472-E8100AE07416");
			isSuccess = false;
		}

		if (!isSuccess)
		{
			Path = cgiClient.GetDefaultStreamPath(subParams.StreamType);

			// The fallback attempt is not wrapped in a try block, so its exceptions propagate to
			// the caller.
			isSuccess = base.TryConnect();
		}

		return isSuccess;
	}
}

internal class SequenceCheckedStream : DLinkVideoStreamBase
{
	/// <summary>
	/// Null means no header has been seen since the last start, so the first frame is never counted
	/// as a gap.
	/// </summary>
	private uint? lastSequence;
	/// <summary>
	/// Caps sequence-error logging at 10 reports per start.
	/// </summary>
	private int reportedErrors;
	private readonly DeviceInfoLogger errorLogger = new DeviceInfoLogger(1800000, false);

	public SequenceCheckedStream(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{
	}

	protected override void StartReading()
	{
		// Both counters are reset on each start, so a reconnect neither compares against an old
		// sequence number nor inherits the report cap.
		reportedErrors = 0;
		lastSequence = null;
		base.StartReading();
		var reader = ServiceLocator.CreateBorderReader<FrameCallbackSlot>(IncomingStream);
		// The existing header handler is combined with OnSequenceHeader, not replaced, so both run
		// for each header.
		reader.SetHeaderHandler((CustomPacketHandler)Delegate.Combine(reader.GetHeaderHandler(), new CustomPacketHandler(OnSequenceHeader)));
		reader.RegisterHeader<DLinkFrameHeader>();
	}

	protected void OnSequenceHeader(CustomHeaderBase header, ByteDataChunk chunk)
	{
		var frameHeader = header as DLinkFrameHeader;
		if (frameHeader != null)
		{
			if (lastSequence.HasValue)
			{
				// Unsigned subtraction wraps. For example, last = uint.MaxValue and next = 0 gives
				// delta 1, so the rollover is not reported as a gap.
				uint delta = frameHeader.SequenceNumber - lastSequence.Value;
				if (delta != 1u && reportedErrors < 10)
				{
					reportedErrors++;
					errorLogger.Write("SeqErrorsCount", string.Format("Нарушение последовательности пакетов. Был пакет с индексом {0}, стал с индексом {1}", lastSequence.Value, frameHeader.SequenceNumber), false);
				}
			}
			lastSequence = frameHeader.SequenceNumber;
		}
		// Runs for every header type, not only DLinkFrameHeader, so no chunk is dropped.
		ProcessChunk(chunk);
	}

	protected override ChunkParser CreateTransport()
	{
		return new ArchiveFrameReader(Connection.GetStream(), null);
	}
}

internal class RawFrameStream : DLinkVideoStreamBase
{
	public RawFrameStream(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{
	}

	protected override void StartReading()
	{
		base.StartReading();
		var reader = ServiceLocator.CreateBorderReader<ChunkReader>(IncomingStream);
		// Stops only between chunks, so a blocking ReadChunk delays the stop until data arrives or
		// the read fails.
		while (!IsStopRequested)
		{
			ByteDataChunk chunk = ((IChunkSource)reader).ReadChunk();
			ProcessChunk(chunk);
		}
	}

	protected override ChunkParser CreateTransport()
	{
		var options = new ParserOptions();
		return new FrameParser(Connection.GetStream(), Connection.GetBoundary(), options);
	}
}

internal abstract class DLinkVideoStreamBase : DLinkStreamBase
{
	private FrameAssembler3 frameAssembler;
	private readonly IFrameContext frameContext;
	private readonly string formatName;

	protected DLinkVideoStreamBase(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{
		// Any other format leaves frameContext and formatName null, and both are later passed to
		// the assembler and to BuildStreamFormat.
		switch (subParams.StreamFormat)
		{
			case VideoStreamFormats.H264:
				frameContext = new H264VideoCodec(false);
				formatName = "H264";
				break;
			case VideoStreamFormats.MPEG4:
				frameContext = new RawVideoCodec();
				formatName = "MPEG4";
				break;
			case VideoStreamFormats.MJPEG:
				frameContext = new PlainVideoCodec();
				formatName = "MJPEG";
				break;
		}
	}

	protected override string BuildStreamFormat(string description)
	{
		return cgiClient.BuildStreamFormat(description, formatName, subParams.StreamType);
	}

	protected override bool TryConnect()
	{
		if (conParams.PanoramicMode != null)
		{
			// The panoramic display mode is set on the camera before the stream opens, and any
			// failure there throws before a connection is attempted.
			SetPanoramicMode(conParams.PanoramicMode);
		}
		return base.TryConnect();
	}

	protected override void StartReading()
	{
		// ProcessChunk relies on this assembler, so subclasses call base.StartReading before they
		// create readers that feed chunks.
		frameAssembler = new FrameAssembler3(ReferencedBytes);
		frameAssembler.FrameReceived += new Action<RawVideoFrame>(base.OnNewFrame);
	}

	private void SetPanoramicMode(PanoramicMode panoramicMode)
	{
		var mode = panoramicMode as DLink_NIPCA_PanoramicMode;
		if (mode == null)
		{
			throw new ConnectionException("Ошибка при преобразовании типа панорамного режима DLink");
		}
		if (string.IsNullOrEmpty(mode.Url))
		{
			throw new ConnectionException(string.Format("Панорманый режим {0} не содержит url", mode));
		}
		// mode.Url is inserted as the displaymode query value exactly as given.
		string url = string.Format("http://{0}/cgi-bin/fisheye.cgi?displaymode={1}", conParams.Address, mode.Url);
		HttpHelper4.SendRequest(CameraCredentials, url, false, true, null, "\r\n", false, 15000);
	}

	protected void ProcessChunk(ByteDataChunk chunk)
	{
		frameAssembler.Submit(chunk, true, frameContext);
	}
}

internal class DLinkFrameHeader : SequencedHeaderBase
{
	private ushort width;
	private ushort frameRate;
	private ushort height;
	private ushort flags;

	public ushort Width
	{
		get { return width; }
		private set { width = value; }
	}
	public ushort FrameRate
	{
		get { return frameRate; }
		private set { frameRate = value; }
	}
	public ushort Height
	{
		get { return height; }
		private set { height = value; }
	}
	public ushort Flags
	{
		get { return flags; }
		private set { flags = value; }
	}
	/// <summary>
	/// The four-byte pattern that the reader matches to recognise this header.
	/// </summary>
	private static readonly byte[] SignatureBytes = new Byte[] { 0x00, 0x00, 0x01, 0xF5 };

	public override byte[] Signature
	{
		get { return SignatureBytes; }
	}

	protected override void _Initialize(byte[] data, int start)
	{
		base._Initialize(data, start);

		// The picture fields start at byte 28 after the header start and are four consecutive
		// ushorts: width at 28, frame rate at 30, height at 32 and flags at 34. Note that frame
		// rate comes before height.
		int offset = start + 28;
		Width = ((IIntReader)ByteReader).ReadUInt16(data, offset);
		offset += 2;
		FrameRate = ((IIntReader)ByteReader).ReadUInt16(data, offset);
		offset += 2;
		Height = ((IIntReader)ByteReader).ReadUInt16(data, offset);
		offset += 2;
		Flags = ((IIntReader)ByteReader).ReadUInt16(data, offset);
	}
}

internal abstract class DLinkStreamBase : FrameProviderBase9
{
	protected DLinkCgiClient cgiClient;
	protected MjpegStreamReader Connection;

	protected abstract string BuildStreamFormat(string description);

	protected DLinkStreamBase(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{
		cgiClient = new DLinkCgiClient(conParams);
	}

	protected virtual string GetStreamDescription()
	{
		return cgiClient.GetStreamDescription();
	}

	/// <summary>
	/// Returns true whenever Open returns, so connection failures reach the caller only as
	/// exceptions.
	/// </summary>
	protected override bool TryConnect()
	{
		SetDefaultPort(80);
		string description = GetStreamDescription();
		Path = BuildStreamFormat(description);
		Connection = new MjpegStreamReader(Host, Port, Path, CameraCredentials, null, GetConnectTimeout());
		Connection.Open();
		return true;
	}

	protected override void Disconnect()
	{
		// Disconnect may run before TryConnect has created Connection, hence the null check.
		Connection?.Close();
	}
}
