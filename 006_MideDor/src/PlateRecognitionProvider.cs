/*
 * Reads plate-recognition alerts from a camera's HTTP event stream and raises one plate event per
 * alert. Initialize opens the stream and wraps it in a parser that cuts the bytes into chunks
 * bounded by a start sequence and the closing alert tag. ProcessPlates must run only after
 * Initialize, because eventStream is set there. Each call reads one chunk, parses it through
 * AlertParser and passes any plate to OnPlateFound. Stop closes the stream.
 */
using System.Threading;
using System.Net;

using Basic.Device.Analysts.Events;
using Basic.Data;
using Basic.Parsing.TransportLevel.Pattern;
using Gardalor.RealTimeFrameProviding;
using AlarmSession = HttpStreamClient;
using ChunkReader3 = PatternParser2;
using IChunkReaderFactory = FrameAssembler;
using ChunkReaderFactory = ParserFactoryImpl;
using MultipartBorderParser = PatternParser3;

internal class PlateRecognitionProvider : PlateDetectorBase
{
	public PlateRecognitionProvider(ConnectionParameters conParameters, NetworkCredential credential)
		: base(conParameters, credential)
	{
	}

	public override bool Initialize()
	{
		base.Initialize();
		// Closing any earlier client first keeps a repeated Initialize from leaving the previous
		// connection open.
		iDataStream?.Close();
		iDataStream = PicUploadClientFactory.InitializeHttpClient(ConParams, Credential);

		iDataStream.Open();
		MultipartBorderParser queue = new MultipartBorderParser(iDataStream.ResponseStream, messageDetectingSequence, messageEndSequence, IncomingBorder.Both);
		eventStream = eventStreamPacker.CreateParser<ChunkReader3>(queue);
		return true;
	}


	public override void ProcessPlates(CancellationToken stopToken)
	{
		ByteDataChunk xmlData;
		try
		{
			// An end of stream ends this call without raising an event.
			xmlData = eventStream.ReadChunk(stopToken);
		}
		catch (System.IO.EndOfStreamException)
		{
			return;
		}

		var iEvent = ParsePlateRecognitionEventData(xmlData);
		if (iEvent == null)
		{
			return;
		}

		OnPlateFound(iEvent);
	}

	/// <summary>The chunk's plate event, null for an alert without a plate (the hook the TCM camera's XML provider overrides).</summary>
	protected virtual RawEvent ParsePlateRecognitionEventData(ByteDataChunk xmlData)
	{
		var plate = AlertParser.ParseAlert(xmlData, LocalTimeZone);
		if (plate == null)
		{
			return null;
		}

		byte[] img = new byte[0];
		// The image is extracted only when a plate was read; for the literal "unknown" plate the
		// event carries an empty array.
		if (plate.Plate.PlateNumber != "unknown")
		{
			img = AlertParser.GetImageBytes(xmlData);
		}

		var iEvent = new CameraBuiltInPlateRecognitionEvent(
			plate.Plate.PlateNumber, plate.Plate.Direction, img,
			plate.Plate.Country, plate.LaneNumber, plate.Plate.CaptureTime, plate.Speed, plate.Violation,
			plate.Confidence, plate.Color, plate.VehicleType);

		return iEvent;
	}

	public override void Stop()
	{
		iDataStream?.Close();
	}

	private AlarmSession iDataStream;
	private ChunkReader3 eventStream;
	private readonly IChunkReaderFactory eventStreamPacker = new ChunkReaderFactory();

	private static readonly byte[] messageDetectingSequence = new byte[] { 0xFF, 0xD8 };
	/// <summary>
	/// The closing tag that ends each chunk; XmlAlertBody later cuts the XML out of the chunk from
	/// the matching opening tag.
	/// </summary>
	private static readonly byte[] messageEndSequence = System.Text.Encoding.UTF8.GetBytes("</EventNotificationAlert>");
}
