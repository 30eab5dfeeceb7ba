/*
 * Holds the shared context of a face capture: device channel number, device name, capture time and
 * a content id, each bound by Json.NET from the key named on its property.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.CompilerServices;

internal class TargetAttributes
{
	private long deviceChannel;

	private string deviceName;

	private DateTimeOffset faceTime;

	private string contentId;

	[JsonProperty("deviceChannel")]
	public long DeviceChannel
	{
		get
		{
			return this.deviceChannel;
		}
		set
		{
			this.deviceChannel = value;
		}
	}

	[JsonProperty("deviceName")]
	public string DeviceName
	{
		get
		{
			return this.deviceName;
		}
		set
		{
			this.deviceName = value;
		}
	}

	[JsonProperty("faceTime")]
	public DateTimeOffset FaceTime
	{
		get
		{
			return this.faceTime;
		}
		set
		{
			this.faceTime = value;
		}
	}

	/// <summary>
	/// The JSON key is "contentID" with a capital ID, unlike the property name.
	/// </summary>
	[JsonProperty("contentID")]
	public string ContentId
	{
		get
		{
			return this.contentId;
		}
		set
		{
			this.contentId = value;
		}
	}
}
