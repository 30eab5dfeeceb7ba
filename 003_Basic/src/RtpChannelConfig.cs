/*
 * XML-serializable form of an RTP channel description, with fixed root and element names.
 * XmlSerializer needs the empty constructor; the other one copies fields from an
 * RtpChannelDescription.
 */
using System.Xml.Serialization;

[XmlRoot("RtpXmlSerializableChannel")]
public class RtpChannelConfig
{
	[XmlElement("RtpInterleavedPort")]
	public int RtpInterleavedPort;

	[XmlElement("RtcpInterleavedPort")]
	public int RtcpInterleavedPort;

	[XmlElement("PayloadType")]
	public int PayloadType;

	[XmlElement("Prefix")]
	public byte[] Prefix;

	[XmlElement("PrefixOnlyAfterMarker")]
	public bool PrefixOnlyAfterMarker;

	public RtpChannelConfig()
	{
	}

	/// <summary>
	/// The source's Ssrc becomes RtpInterleavedPort and its Channel becomes RtcpInterleavedPort.
	/// Prefix shares the Payload array rather than copying it.
	/// </summary>
	public RtpChannelConfig(RtpChannelDescription rtspPtsQueue)
	{
		RtpInterleavedPort = rtspPtsQueue.Ssrc;
		RtcpInterleavedPort = rtspPtsQueue.Channel;
		PayloadType = rtspPtsQueue.PayloadType;
		Prefix = rtspPtsQueue.Payload;
		PrefixOnlyAfterMarker = rtspPtsQueue.Marker;
	}
}
