/*
 * Top-level shape of an event message as Json.NET reads it: source address, port, protocol and
 * MAC, channel id and name, event time, type, state and description, plus a count and an array of
 * FaceCapture entries. Deserializing into this class also fills the nested FaceCapture and
 * TargetAttributes objects from the same JSON tree. The setters store values unchanged, and no
 * field is validated or derived from another.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.CompilerServices;

namespace MideDor.DevCon.VeldeDor.Models.DS_2XXXXXX.Alarms.Thermal.Json
{
internal class EventMessage
{
	private string ipAddress;

	private long portNo;

	private string protocol;

	private string macAddress;

	private long channelId;

	private DateTimeOffset dateTime;

	private long activePostCount;

	private string eventType;

	private string eventState;

	private string eventDescription;

	private string channelName;

	private FaceCapture[] faceCaptures;

	[JsonProperty("ipAddress")]
	public string IpAddress
	{
		get
		{
			return this.ipAddress;
		}
		set
		{
			this.ipAddress = value;
		}
	}

	[JsonProperty("portNo")]
	public long PortNo
	{
		get
		{
			return this.portNo;
		}
		set
		{
			this.portNo = value;
		}
	}

	[JsonProperty("protocol")]
	public string Protocol
	{
		get
		{
			return this.protocol;
		}
		set
		{
			this.protocol = value;
		}
	}

	[JsonProperty("macAddress")]
	public string MacAddress
	{
		get
		{
			return this.macAddress;
		}
		set
		{
			this.macAddress = value;
		}
	}

	/// <summary>
	/// Bound to the key "channelID"; if the payload uses a different key, the number is not read
	/// and stays 0.
	/// </summary>
	[JsonProperty("channelID")]
	public long ChannelId
	{
		get
		{
			return this.channelId;
		}
		set
		{
			this.channelId = value;
		}
	}

	[JsonProperty("dateTime")]
	public DateTimeOffset DateTime
	{
		get
		{
			return this.dateTime;
		}
		set
		{
			this.dateTime = value;
		}
	}

	[JsonProperty("activePostCount")]
	public long ActivePostCount
	{
		get
		{
			return this.activePostCount;
		}
		set
		{
			this.activePostCount = value;
		}
	}

	[JsonProperty("eventType")]
	public string EventType
	{
		get
		{
			return this.eventType;
		}
		set
		{
			this.eventType = value;
		}
	}

	[JsonProperty("eventState")]
	public string EventState
	{
		get
		{
			return this.eventState;
		}
		set
		{
			this.eventState = value;
		}
	}

	[JsonProperty("eventDescription")]
	public string EventDescription
	{
		get
		{
			return this.eventDescription;
		}
		set
		{
			this.eventDescription = value;
		}
	}

	[JsonProperty("channelName")]
	public string ChannelName
	{
		get
		{
			return this.channelName;
		}
		set
		{
			this.channelName = value;
		}
	}

	/// <summary>
	/// The JSON key is the singular "faceCapture" while the property is plural; it holds the whole
	/// array and stays null if the key is absent.
	/// </summary>
	[JsonProperty("faceCapture")]
	public FaceCapture[] FaceCaptures
	{
		get
		{
			return this.faceCaptures;
		}
		set
		{
			this.faceCaptures = value;
		}
	}
}
}
