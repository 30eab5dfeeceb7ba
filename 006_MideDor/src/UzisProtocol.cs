/*
 * Turns one alert chunk into a plate reading. ParseAlert cuts the XML from the opening alert tag
 * to the chunk's end and takes the capture time from absTime by regex, converting it to UTC. It
 * then deserializes the same text and returns null when AlarmDataType is not 0. PlateReading runs
 * the violation, vehicle type and color through the converter tables. GetImageBytes separately
 * picks an image span from the same chunk.
 */
using EventNotification = EventNotificationAlert2;
using System;
using System.Globalization;

internal class PlateInfo2
{
	public PlateInfo2(string plateNumber, DateTime captureTime, string direction, string country, byte[] image)
	{
		this.plateNumber = plateNumber;
		this.captureTime = captureTime;
		this.direction = direction;
		this.country = country;
		this.image = image;
	}

	public string PlateNumber { get { return plateNumber; } }
	public DateTime CaptureTime { get { return captureTime; } }
	public string Direction { get { return direction; } }
	public string Country { get { return country; } }
	public byte[] Image { get { return image; } }

	private readonly string plateNumber;
	private readonly DateTime captureTime;
	private readonly string direction;
	private readonly string country;
	private readonly byte[] image;
}

internal class PlateReading
{
	public PlateReading(
		string plateNumber,
		DateTime captureTime,
		string direction,
		string country,
		byte[] image,
		int laneNumber,
		int speed,
		int violation,
		string vehicleType,
		string color,
		int confidence)
	{
		plate = new PlateInfo2(plateNumber, captureTime, direction, country, image);
		this.laneNumber = laneNumber;
		this.speed = speed;
		// The stored violation, vehicle type and color are translated resource keys, or empty
		// strings when unmapped, never the raw codes.
		this.violation = ViolationConverter.Translate(violation);
		this.vehicleType = VehicleTypeConverter.Translate(vehicleType);
		this.color = ColorConverter.Translate(color);
		this.confidence = confidence;
	}

	public PlateInfo2 Plate { get { return plate; } }
	public int LaneNumber { get { return laneNumber; } }
	public int Speed { get { return speed; } }
	public string Violation { get { return violation; } }
	public string VehicleType { get { return vehicleType; } }
	public string Color { get { return color; } }
	public int Confidence { get { return confidence; } }

	private readonly PlateInfo2 plate;
	private readonly int laneNumber;
	private readonly int speed;
	private readonly string violation;
	private readonly string vehicleType;
	private readonly string color;
	private readonly int confidence;
}

internal static class AlertParser
{
	public static byte[] GetImageBytes(Basic.Data.ByteDataChunk data)
	{
		byte[] bytes = PureImageBytes(data);
		return bytes;
	}

	public static PlateReading ParseAlert(Basic.Data.ByteDataChunk data, TimeZoneInfo timeZone)
	{
		byte[] xmlBytes = XmlAlertBody(data);
		String xmlString = System.Text.Encoding.UTF8.GetString(xmlBytes);
		DateTime timestamp = ParsedTimestamp(xmlString, timeZone);
		EventNotification xml = DeSerializedXml(xmlString);

		var xmlPlate = xml.AnprData;
		// A nonzero AlarmDataType is treated as an alert without a plate, so the caller raises no
		// event.
		bool isPlateMissing = xmlPlate.AlarmDataType != 0;
		if (isPlateMissing)
		{
			return null;
		}

		// Country is fixed to "NON" and the image is left empty here; the provider fills the image
		// from GetImageBytes.
		var plate = new PlateReading(
			xmlPlate.LicensePlate,
			timestamp,
			DirectionConverter.Translate(xmlPlate.DetectDirection),
			"NON",
			new byte[0],
			xmlPlate.LineNumber,
			xmlPlate.VehicleDetails.Speed,
			xmlPlate.IllegalDetails.IllegalCode,
			xmlPlate.VehicleType,
			xmlPlate.VehicleDetails.Color,
			xmlPlate.ConfidenceLevel);

		return plate;
	}

	private static byte[] PureImageBytes(Basic.Data.ByteDataChunk data)
	{
		// Scans the chunk for start and end marker pairs and keeps the shortest span found, with a
		// later span winning a tie. max_boundary_length holds that span's offset and
		// argmax_boundary_length its length. For example, spans of 5000 and then 1200 bytes keep
		// the 1200-byte one.
		int search_from = data.BeginOffset;

		int boundary_length;
		int max_boundary_length = -1;
		int argmax_boundary_length = int.MaxValue;
		do
		{
			int current_offset = FindBoundaryJpeg(data, search_from, out boundary_length);
			search_from += boundary_length;

			if (argmax_boundary_length >= boundary_length && boundary_length != 0)
			{
				max_boundary_length = current_offset;
				argmax_boundary_length = boundary_length;
			}
		}
		while (boundary_length > 0);

		// No complete span was found, so an empty array is returned.
		if (max_boundary_length < 0)
		{
			return new byte[0];
		}

		byte[] imageData = new byte[argmax_boundary_length];
		Buffer.BlockCopy(data.Buffer, max_boundary_length, imageData, 0, argmax_boundary_length);

		return imageData;
	}

	private static int FindBoundaryJpeg(Basic.Data.ByteDataChunk data, int offset, out int range)
	{
		// range stays 0 whenever either marker is missing, and that ends the caller's loop.
		range = 0;

		int searchFrom = ByteSearch.IndexOf2(data.Buffer, MjpegFrameAssembler.StartMarker, offset, data.Length - offset);
		if (searchFrom == -1)
		{
			return -1;
		}

		int searchTo = ByteSearch.IndexOf2(data.Buffer, MjpegFrameAssembler.EndMarker, searchFrom, data.Length - searchFrom);
		if (searchTo == -1)
		{
			return -1;
		}
		// The span runs from the start marker through the whole end marker, hence adding
		// EndMarker.Length.
		range = searchTo - searchFrom + MjpegFrameAssembler.EndMarker.Length;

		return searchFrom;
	}

	internal static byte[] XmlAlertBody(Basic.Data.ByteDataChunk data)
	{
		int boundaryIndex = ByteSearch.IndexOf2(data.Buffer, System.Text.Encoding.UTF8.GetBytes("<EventNotificationAlert"), data.BeginOffset, data.Length);

		// The body runs from the opening tag to the chunk's end. For example, with BeginOffset
		// 100, Length 500 and the tag at 350, size is 250, covering bytes 350 to 599.
		int size = data.BeginOffset + data.Length - boundaryIndex;
		byte[] body = new byte[size];
		Buffer.BlockCopy(data.Buffer, boundaryIndex, body, 0, size);

		return body;
	}

	private static EventNotification DeSerializedXml(string xml)
	{
		// Prepends a UTF-8 XML declaration to the cut-out body before it is deserialized.
		xml = @"<?xml version=""1.0"" encoding=""UTF-8""?> " + xml;

		// Namespaces = false makes the reader ignore namespace declarations and keep prefixed
		// names as written. DtdProcessing.Prohibit makes the reader throw if the text contains a
		// DTD.
		using (var stringReader = new System.IO.StringReader(xml))
		using (var reader = new System.Xml.XmlTextReader(stringReader) { Namespaces = false, DtdProcessing = System.Xml.DtdProcessing.Prohibit, XmlResolver = null })
		{
			var serializer = new System.Xml.Serialization.XmlSerializer(typeof(EventNotification));
			return (EventNotification)serializer.Deserialize(reader);
		}
	}

	private static DateTime ParsedTimestamp(string xml, TimeZoneInfo timeZone)
	{
		// \d* accepts any number of digits, but ParseExact needs exactly the 17 that
		// yyyyMMddHHmmssfff describes. A missing absTime element gives an empty group and a
		// FormatException.
		var match = System.Text.RegularExpressions.Regex.Match(xml, @"<absTime>(?<datePartName>\d*)<");
		var CaptureTime = DateTime.ParseExact(match.Groups["datePartName"].Value, @"yyyyMMddHHmmssfff", System.Globalization.CultureInfo.InvariantCulture);
		// The parsed value has Unspecified kind, so ConvertTimeToUtc treats it as a time in
		// timeZone.
		var timestamp = TimeZoneInfo.ConvertTimeToUtc(CaptureTime, timeZone);
		return timestamp;
	}
}
