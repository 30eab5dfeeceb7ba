/*
 * Reads plate recognition events from a camera's HTTP stream and raises each one as a plate event.
 * StartSession must run first, because it opens the HTTP client and builds the reader. That reader
 * splits the stream into chunks that run from a two-byte start marker to the closing
 * EventNotificationAlert tag. Each ReceiveFrame call pulls one chunk, parses it through
 * PlateEventParser2 and passes any result to OnPlateFound. Close disposes the client.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Device.Analysts.PlateRecognition;
using Basic.Parsing.TransportLevel.Pattern;

internal class PlateEventFrameProvider : NetworkFrameProviderBase
{
	private HttpEventClient _httpCommunicator;
	private ChunkReader2 _reader;
	private readonly IReaderFactory _multipartChunkProvider = new DefaultParserRunner();
	private static readonly Byte[] PartBegin = new byte[] { 0xff, 0xd8 };
	private static readonly Byte[] PartEnd = Encoding.UTF8.GetBytes("</EventNotificationAlert>");

	public PlateEventFrameProvider(ConnectionParameters conParameters, NetworkCredential credential) : base(
		conParameters, credential)
	{
	}

	public override Boolean StartSession()
	{
		base.StartSession();
		// Disposes any client left from an earlier session, so a restart does not keep two
		// connections open.
		_httpCommunicator?.Dispose();
		_httpCommunicator = HttpClientFactory.InitializeHttpClient(ConParams, NetworkCredential);
		_httpCommunicator.AddAcceptContentType();
		BorderPattern levels = new BorderPattern(_httpCommunicator.GetIncomingStream(), PartBegin, PartEnd, IncomingBorder.Mjpeg);
		_reader = _multipartChunkProvider.CreatePackageReader<ChunkReader2>(levels);
		return true;
	}


	public override void ReceiveFrame(CancellationToken ct)
	{
		ByteDataChunk chunk;
		try
		{
			chunk = _reader.NextPackage(ct);
		}
		catch (EndOfStreamException)
		{
			// When the stream ends, this call returns quietly and raises no event.
			return;
		}

		var eventData = ParsePlateRecognitionEventData(chunk);
		// A null result means the alert was rejected, for example because its AlarmDataType was
		// nonzero; in that case nothing is raised.
		if (eventData == null)
			return;
		OnPlateFound(eventData);
	}

	public override void Close()
	{
		_httpCommunicator?.Dispose();
	}

	protected virtual RawEvent ParsePlateRecognitionEventData(ByteDataChunk eventData)
	{
		var parsedChunk = PlateEventParser2.ParseEvent(eventData, TimeZone);
		if (parsedChunk == null)
			return null;

		var imageArray = new byte[] { };
		// The image is not extracted when the plate reads "unknown", so the event carries an empty
		// array.
		var isUnknown = NumberParser.AreEqual(parsedChunk.Plate.PlateNumber, "unknown");
		if (!isUnknown)
			imageArray = PlateEventParser2.ExtractImage(eventData);

		var plateEvent = new CameraBuiltInPlateRecognitionEvent(parsedChunk.Plate.PlateNumber,
			parsedChunk.Plate.Direction,
			imageArray,
			parsedChunk.Plate.Country,
			parsedChunk.Lane,
			parsedChunk.Plate.CaptureTime,
			parsedChunk.Speed,
			parsedChunk.Violation,
			parsedChunk.Confidence,
			parsedChunk.Color,
			parsedChunk.VehicleType);

		return plateEvent;
	}
}
