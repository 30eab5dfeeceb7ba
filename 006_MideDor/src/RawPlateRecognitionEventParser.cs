/*
 * Pulls the XML alert text and the smallest embedded image out of one received chunk and builds
 * PlateEventData from them. ParseEvent finds the alert text, reads its absTime and converts it to
 * UTC, deserializes it, and returns null when AlarmDataType is nonzero. Image bytes are extracted
 * separately through ExtractImage. PlateInfo is the immutable holder for the plate fields.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
using Basic.Data;

internal class PlateInfo
{
	private readonly string _plate;
	private readonly DateTime _captureTime;
	private readonly string _direction;
	private readonly string _country;
	private readonly byte[] _image;

	public string PlateNumber
	{
		get { return this._plate; }
	}

	public DateTime CaptureTime
	{
		get { return this._captureTime; }
	}

	public string Direction
	{
		get { return this._direction; }
	}

	public string Country
	{
		get { return this._country; }
	}

	public byte[] Image
	{
		get { return this._image; }
	}

	public PlateInfo(string plate,
		DateTime captureTime,
		string direction,
		string country,
		byte[] image)
	{
		_plate = plate;
		_captureTime = captureTime;
		_direction = direction;
		_country = country;
		_image = image;
	}
}

internal static class PlateEventParser2
{
	public static byte[] ExtractImage(ByteDataChunk b)
	{
		byte[] imageArray = Parse(b);
		return imageArray;
	}

	public static PlateEventData ParseEvent(ByteDataChunk b, TimeZoneInfo c)
	{
		String e = ExtractXmlPayload(b);
		DateTime f = ParseTime(e, c);
		EventNotificationAlert2 m = DeserializeAlert(e);
		Boolean isUnknown = m.AnprData.AlarmDataType != 0;
		if (isUnknown)
			return null;

		AnprRecord record = m.AnprData;
		// Country is fixed to "NON" and the image is left empty here; the caller extracts the
		// image in a separate step.
		PlateEventData t = new PlateEventData(record.LicensePlate, f, DirectionLookup.GetDirectionName(record.DetectDirection), "NON", new byte[] { }, record.LineNumber, record.VehicleDetails.Speed, record.IllegalDetails.IllegalCode, record.VehicleType, record.VehicleDetails.Color, record.ConfidenceLevel);
		return t;
	}

	public static String ExtractXmlPayload(ByteDataChunk b)
	{
		// The text runs from the first alert opening tag to the end of the buffer, so anything
		// after the alert is included in it.
		int c = RtspResponseParser.IndexOf(b, System.Text.Encoding.UTF8.GetBytes("<EventNotificationAlert"));
		String e = System.Text.Encoding.UTF8.GetString(b.Buffer, c,
			b.Length - c);
		return e;
	}

	/// <summary>
	/// Walks every start-to-end marker span in the chunk and keeps the shortest one; because the
	/// test is &gt;=, a tie goes to the later span. For example, spans of 5000 and 1200 bytes
	/// return a 1200-byte copy. The loop stops when FindImage reports a length of 0, and if no span
	/// was found the result is an empty array.
	/// </summary>
	static Byte[] Parse(ByteDataChunk b)
	{
		int current = b.BeginOffset;
		int nextReminder;
		int bufferOffset = -1;
		int shortestLength = Int32.MaxValue;
		do
		{
			int nextImageBeginOffset = FindImage(b, current, out nextReminder);
			current = nextImageBeginOffset + nextReminder;
			if (shortestLength >= nextReminder && nextReminder != 0)
			{
				bufferOffset = nextImageBeginOffset;
				shortestLength = nextReminder;
			}
		} while (nextReminder > 0);

		if (bufferOffset < 0)
			return new Byte[0];

		Byte[] resultImage = new Byte[shortestLength];
		Buffer.BlockCopy(b.Buffer, bufferOffset, resultImage, 0, shortestLength);
		return resultImage;
	}

	private static int FindImage(ByteDataChunk b, int offset, out int length)
	{
		length = 0;
		int imageBeginOffset = RtspResponseParser.IndexOf(b.Buffer, JpegMarkers.StartOfImage, offset, b.Length - offset);
		if (imageBeginOffset == -1)
			return -1;

		int imageEndOffset = RtspResponseParser.IndexOf(b.Buffer, JpegMarkers.EndOfImage, imageBeginOffset, b.Length - imageBeginOffset);
		if (imageEndOffset == -1)
			return -1;
		// The length includes the end marker. For example, a start at 100 and an end marker at
		// 1098 give 998 plus the marker's length.
		length = imageEndOffset - imageBeginOffset + JpegMarkers.EndOfImage.Length;
		return imageBeginOffset;
	}

	static EventNotificationAlert2 DeserializeAlert(String b)
	{
		// The extracted text begins at the root element, so an XML declaration is prepended before
		// parsing.
		b = "<?xml version=\"1.0\" encoding=\"UTF-8\"?> " + b;
		using (StringReader r = new StringReader(b))
		using (XmlTextReader reader = new XmlTextReader(r))
		{
			// With namespace processing off, an xmlns attribute is read as an ordinary attribute.
			// Element names then match the serializer's type by their plain names.
			reader.Namespaces = false;
			reader.XmlResolver = null;
			XmlSerializer des = new XmlSerializer(typeof(EventNotificationAlert2));
			return (EventNotificationAlert2)des.Deserialize(reader);
		}
	}

	static DateTime ParseTime(String b, TimeZoneInfo c)
	{
		// Captures the digits after <absTime>. If the tag is missing, the group is empty and
		// ParseExact throws FormatException. The 17-digit value is read as a time in zone c and
		// then converted to UTC.
		Match m = Regex.Match(b, "<absTime>(?<datePartName>\\d*)<");
		DateTime time = DateTime.ParseExact(m.Groups["datePartName"].Value, "yyyyMMddHHmmssfff",
			CultureInfo.InvariantCulture);
		var determinedTime = TimeZoneInfo.ConvertTimeToUtc(time, c);
		return determinedTime;
	}
}
