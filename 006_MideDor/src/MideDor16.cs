/*
 * Reads plate recognition events from a camera in one of two wire formats. On each stream opening,
 * TcmFrameProvider queries the device info and picks either the XML-based provider or the binary
 * one. The binary provider streams an HTTP response through PrefixedChunkParser and decodes each
 * 154-byte packet with BinaryPlateEventParser, while the XML provider hands each event chunk to
 * XmlPlateEventParser. Both paths convert camera-local timestamps to UTC and wrap the results in
 * CameraBuiltInPlateRecognitionEvent.
 */
#pragma warning disable 1591

using System;
using System.Net;
using System.Threading;
using Basic;
using Basic.Data;
using Basic.Device.Analysts.AccessControl;
using Basic.Device.Analysts.PlateRecognition;
using Basic.Parsing.TransportLevel;
using Gardalor.RealTimeFrameProviding;
using LineCrossingSubstream = PlateEventProvider;
using NetworkFrameProviderBase = PlateDetectorBase;
using HttpEventClient = HttpStreamClient;
using PlateEventFrameProvider = PlateRecognitionProvider;
using PlateEventData = PlateReading;

internal class BinaryPlateRecognitionProvider : NetworkFrameProviderBase
{
	/// <summary>
	/// Fixed packet size in bytes, prefix included, handed to the parser as its chunk length.
	/// </summary>
	private const int EventPacketLength = 154;
	private HttpEventClient _httpClient;
	private PrefixedChunkParser _parser;
	private readonly FrameAssembler _readerFactory = new ParserFactoryImpl();
	private static readonly byte[] EventPacketPrefix = { 0x00, 0x00, 0x00, 0x9C, 0x00, 0x00, 0x00, 0xB0 };

	public BinaryPlateRecognitionProvider( ConnectionParameters conParameters, NetworkCredential credential )
		: base( conParameters, credential )
	{
	}

	public override bool Initialize()
	{
		base.Initialize();

		// Closing the previous client first keeps a repeated Initialize from leaving the earlier
		// connection open.
		if( _httpClient != null )
			_httpClient.Close();

		_httpClient = PicUploadClientFactory.InitializeHttpClient( ConParams, Credential );

		_httpClient.Open();

		// The parser reads directly from the response stream of the client opened just above, so
		// the client must be open before this point.
		StreamParserParameters parameters = new StreamParserParameters( _httpClient.ResponseStream, EventPacketPrefix, EventPacketLength );

		_parser = _readerFactory.CreateParser<PrefixedChunkParser>( parameters );

		return true;
	}

	public override void ProcessPlates( CancellationToken cancel )
	{
		// Blocks until a full packet is buffered or cancellation is requested.
		ByteDataChunk data = _parser.ReadChunk( cancel );

		if( data == null )
			return;

		PlateInfo2 frontalCameraData = BinaryPlateEventParser.ParsePlateEvent( data, LocalTimeZone );

		// Binary packets carry no lane, so lane 1 is passed.
		CameraBuiltInPlateRecognitionEvent plateRecognitionEvent = new CameraBuiltInPlateRecognitionEvent( frontalCameraData.PlateNumber,
																											frontalCameraData.Direction,
																											frontalCameraData.Image,
																											frontalCameraData.Country,
																											1,
																											frontalCameraData.CaptureTime );

		OnPlateFound( plateRecognitionEvent );
	}

	public override void Stop()
	{
		if( _httpClient != null )
			_httpClient.Close();
	}
}

internal static class BinaryPlateEventParser
{
	public static PlateInfo2 ParsePlateEvent( ByteDataChunk data, TimeZoneInfo cameraTimeZone )
	{
		int frameSize = 0;
		// The plate text is a NUL-terminated byte run starting at chunk offset 16, and the loop
		// counts bytes up to the first zero; for example, "AB12" followed by 0 gives frameSize 4.
		for( ; data[16 + frameSize] != 0; frameSize++ )
			;
		int beginFrameOffset = data.BeginOffset + 16;
		string plateNumber = System.Text.Encoding.UTF8.GetString( data.Buffer, beginFrameOffset, frameSize );
		DateTime eventTime = ParseEventTime( data, cameraTimeZone );
		// No image is taken from binary packets, so an empty array is stored, together with
		// direction "unknown" and country "NON".
		byte[] image = new byte[0];

		PlateInfo2 frontalCameraData = new PlateInfo2(	plateNumber,
														eventTime,
														"unknown",
														"NON",
														image );
		return frontalCameraData;
	}

	private static DateTime ParseEventTime( ByteDataChunk data, TimeZoneInfo cameraTimeZone )
	{
		DateTime eventTime;

		try
		{
			// The year is a big-endian 16-bit value at chunk offset 80; month, day, hour, minute
			// and second follow as single bytes at offsets 82 to 86.
			short year = (short)BigEndianReader.Instance().ReadUInt16( data.Buffer, data.BeginOffset + 80 );
			byte month = data[82];
			byte day = data[83];
			byte hour = data[84];
			byte minute = data[85];
			byte second = data[86];

			DateTime cameraDateTime = new DateTime( year, month, day, hour, minute, second );
			eventTime = TimeZoneInfo.ConvertTimeToUtc( cameraDateTime, cameraTimeZone );
		}
		catch
		{
			// Any failure, such as a zero month or a time that is invalid in the camera zone,
			// falls back to the current UTC time.
			eventTime = DateTime.UtcNow;
		}

		return eventTime;
	}
}

internal class TcmFrameProvider : LineCrossingSubstream
{
	private bool _isTcmCamera;

	public TcmFrameProvider( ConnectionParameters conParams, SubStreamParameters subParams )
		: base( conParams, subParams )
	{
	}

	protected override bool OpenStream( CancellationToken cancel )
	{
		// Detection runs before the base opening proceeds, so _isTcmCamera is already set whenever
		// CreateDetector and IsVehicleDetectionSupported read it.
		_isTcmCamera = DetectTcmCamera();

		return base.OpenStream( cancel );
	}

	protected override NetworkFrameProviderBase CreateDetector()
	{
		if( this._isTcmCamera )
			return new XmlPlateRecognitionProvider( this.conParams, this.credentials );

		return new BinaryPlateRecognitionProvider( this.conParams, this.credentials );
	}

	protected override bool IsVehicleDetectionSupported()
	{
		// TCM cameras always report vehicle detection support; other cameras defer to the base
		// rule.
		return this._isTcmCamera || base.IsVehicleDetectionSupported();
	}

	private bool DetectTcmCamera()
	{
		string response = HttpRequestExecutor.ExecuteGetRequest( CgiCommandExecutorFactory.Create(), this.conParams, "/ISAPI/System/deviceInfo" );

		// A null response counts as a non-TCM camera, which selects the binary provider.
		if( response == null )
			return false;

		return NumberParser.ContainsText( response, "iDS-TCM203" );
	}
}

internal class XmlPlateEventParser
{
	public static PlateEventData ParseEvent( ByteDataChunk data, TimeZoneInfo cameraTimeZone )
	{
		string xmlEventData = System.Text.Encoding.UTF8.GetString( AlertParser.XmlAlertBody( data ) );

		EventNotificationAlert3 eventObj = DeserializeEvent( xmlEventData );

		// Plate, date and direction are trimmed of surrounding whitespace; a missing ANPR element
		// or field makes this throw.
		string plateNumber = eventObj.Anpr.LicensePlate.Trim();
		string eventDateTimeStr = eventObj.EventDateTime.Trim();
		DateTime eventTime = ParseEventTime( eventDateTimeStr, cameraTimeZone );

		string cameraDirection = eventObj.Anpr.Direction.Trim();

		byte[] image = AlertParser.GetImageBytes( data );

		int lane = eventObj.Anpr.Line;

		PlateEventData frontalCameraData = new PlateEventData( plateNumber,
																eventTime,
																cameraDirection,
																"NON",
																image,
																lane,
																0,
																0,
																"",
																"",
																eventObj.Anpr.ConfidenceLevel );

		return frontalCameraData;
	}

	private static DateTime ParseEventTime( string eventDateTimeStr, TimeZoneInfo cameraTimeZone )
	{
		try
		{
			// The K specifier accepts a zone designator, but taking .DateTime discards the parsed
			// offset, so the wall-clock value is interpreted in the camera's time zone.
			DateTimeOffset cameraDateTimeOffset = DateTimeOffset.ParseExact( eventDateTimeStr, "yyyy-MM-ddTHH:mm:ssK", System.Globalization.CultureInfo.InvariantCulture );
			DateTime eventTime = TimeZoneInfo.ConvertTimeToUtc( cameraDateTimeOffset.DateTime, cameraTimeZone );
			return eventTime;
		}
		catch( FormatException )
		{
			Logger.Warning( "Can not parse event date time (" + eventDateTimeStr + "). Current time is used." );
			return DateTime.UtcNow;
		}
	}

	private static EventNotificationAlert3 DeserializeEvent( string xmlEventData )
	{
		// Prepends an XML declaration naming UTF-8 ahead of the body.
		xmlEventData = "<?xml version=\"1.0\" encoding=\"UTF-8\"?> " + xmlEventData;

		using( System.IO.StringReader textReader = new System.IO.StringReader( xmlEventData ) )
		using( System.Xml.XmlTextReader xmlReader = new System.Xml.XmlTextReader( textReader ) { Namespaces = false, DtdProcessing = System.Xml.DtdProcessing.Ignore, XmlResolver = null } )
		{
			System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer( typeof( EventNotificationAlert3 ) );
			// Yields null if the deserialized object is not an EventNotificationAlert3.
			return serializer.Deserialize( xmlReader ) as EventNotificationAlert3;
		}
	}
}

internal class XmlPlateRecognitionProvider : PlateEventFrameProvider
{
	public XmlPlateRecognitionProvider( ConnectionParameters conParameters, NetworkCredential credential )
		: base( conParameters, credential )
	{
	}

	protected override RawEvent ParsePlateRecognitionEventData( ByteDataChunk eventData )
	{
		// Timestamps are converted using the provider's LocalTimeZone, and the lane number comes
		// from the event's line element.
		PlateEventData frontalCameraData = XmlPlateEventParser.ParseEvent( eventData, LocalTimeZone );

		CameraBuiltInPlateRecognitionEvent plateRecognitionEvent = new CameraBuiltInPlateRecognitionEvent( frontalCameraData.Plate.PlateNumber,
																											frontalCameraData.Plate.Direction,
																											frontalCameraData.Plate.Image,
																											frontalCameraData.Plate.Country,
																											frontalCameraData.LaneNumber,
																											frontalCameraData.Plate.CaptureTime );
		return plateRecognitionEvent;
	}
}

#pragma warning restore 1591
