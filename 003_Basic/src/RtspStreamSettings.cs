/*
 * Carries the settings for one RTSP stream connection as plain mutable properties. The two
 * constructors that take ConnectionParameters first apply SetDefaults and then copy login,
 * password, bandwidth, IPv6, push-channel and id values from the parameters. The sub-stream
 * overload then also takes the video format from SubStreamParameters. The parameterless
 * constructor skips both steps, so every field keeps its language default. The audio codec is set
 * only through a write-only enum property that stores a lowercase name, which is read back through
 * EncodingName.
 */
using System;
using Gardalor.Config;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;
using Basic.Deprecated;
using Basic.Protocols.RtspRtp.Rtsp;

public sealed class RtspStreamSettings
{
	/// <summary>
	/// Codec name derived from EncodingFormat. It is empty after SetDefaults or for an unmapped
	/// format, and null if neither the setter nor SetDefaults has run.
	/// </summary>
	private string _encodingName;

	/// <summary>
	/// This is a public field rather than a property; SetDefaults resets it to the enum default.
	/// </summary>
	public GBitOrder SoundBitOrder;

	private int _frameRate;

	private string _streamUrl;

	private bool _isAudioEnabled;

	private bool _isVideoEnabled;

	private bool _isAutoReconnectEnabled;

	private int? _maxRetries;

	private int _channelNumber;

	private RtspProtocolConnectionOrder _connectionOrder;

	private bool _isUdpAllowed;

	private bool _isHeartbeatEnabled;

	private bool _isFrameDropEnabled;

	private bool _isRecordingEnabled;

	private string _login;

	private string _password;

	private string _deviceAddress;

	private string _profileName;

	private int _streamIndex;

	private bool _isNarrowBandwidth;

	private NetworkStreamType _streamType;

	private bool _isIpv6Enabled;

	private bool _isPushChannel;

	private Guid _channelId;

	public string EncodingName => _encodingName;

	public EncodingFormats EncodingFormat
	{
		// The enum value itself is not stored, only the name mapped from it, so there is no
		// getter. A format not listed below clears the name to empty instead of keeping the
		// previous one; for example EncodingFormats.G711U gives "pcmu" and any other value gives
		// "".
		set
		{
			switch (value)
			{
			case EncodingFormats.G711A:
				_encodingName = "pcma";
				break;
			case EncodingFormats.G711U:
				_encodingName = "pcmu";
				break;
			case EncodingFormats.G726:
				_encodingName = "726";
				break;
			case EncodingFormats.GSMAMR:
				_encodingName = "amr";
				break;
			case EncodingFormats.AAC:
				_encodingName = "mpeg";
				break;
			case EncodingFormats.G7221:
				_encodingName = "g7231";
				break;
			default:
				_encodingName = string.Empty;
				break;
			}
		}
	}

	public int FrameRate
	{
		get
		{
			return _frameRate;
		}
		set
		{
			_frameRate = value;
		}
	}

	public string StreamUrl
	{
		get
		{
			return _streamUrl;
		}
		set
		{
			_streamUrl = value;
		}
	}

	public bool IsAudioEnabled
	{
		get
		{
			return _isAudioEnabled;
		}
		set
		{
			_isAudioEnabled = value;
		}
	}

	public bool IsVideoEnabled
	{
		get
		{
			return _isVideoEnabled;
		}
		set
		{
			_isVideoEnabled = value;
		}
	}

	public bool IsAutoReconnectEnabled
	{
		get
		{
			return _isAutoReconnectEnabled;
		}
		set
		{
			_isAutoReconnectEnabled = value;
		}
	}

	/// <summary>
	/// Null after SetDefaults; nothing in this class interprets either null or a count.
	/// </summary>
	public int? MaxRetries
	{
		get
		{
			return _maxRetries;
		}
		set
		{
			_maxRetries = value;
		}
	}

	public int ChannelNumber
	{
		get
		{
			return _channelNumber;
		}
		set
		{
			_channelNumber = value;
		}
	}

	public VideoStreamFormats VideoFormat { get; set; }

	public RtspProtocolConnectionOrder ConnectionOrder
	{
		get
		{
			return _connectionOrder;
		}
		set
		{
			_connectionOrder = value;
		}
	}

	public bool IsUdpAllowed
	{
		get
		{
			return _isUdpAllowed;
		}
		set
		{
			_isUdpAllowed = value;
		}
	}

	public bool IsHeartbeatEnabled
	{
		get
		{
			return _isHeartbeatEnabled;
		}
		set
		{
			_isHeartbeatEnabled = value;
		}
	}

	public bool IsFrameDropEnabled
	{
		get
		{
			return _isFrameDropEnabled;
		}
		set
		{
			_isFrameDropEnabled = value;
		}
	}

	public bool IsRecordingEnabled
	{
		get
		{
			return _isRecordingEnabled;
		}
		set
		{
			_isRecordingEnabled = value;
		}
	}

	public string Login
	{
		get
		{
			return _login;
		}
		set
		{
			_login = value;
		}
	}

	public string Password
	{
		get
		{
			return _password;
		}
		set
		{
			_password = value;
		}
	}

	public string DeviceAddress
	{
		get
		{
			return _deviceAddress;
		}
		set
		{
			_deviceAddress = value;
		}
	}

	public string ProfileName
	{
		get
		{
			return _profileName;
		}
		set
		{
			_profileName = value;
		}
	}

	public int StreamIndex
	{
		get
		{
			return _streamIndex;
		}
		set
		{
			_streamIndex = value;
		}
	}

	public bool IsNarrowBandwidth
	{
		get
		{
			return _isNarrowBandwidth;
		}
		set
		{
			_isNarrowBandwidth = value;
		}
	}

	public NetworkStreamType StreamType
	{
		get
		{
			return _streamType;
		}
		set
		{
			_streamType = value;
		}
	}

	public bool IsIpv6Enabled
	{
		get
		{
			return _isIpv6Enabled;
		}
		set
		{
			_isIpv6Enabled = value;
		}
	}

	public bool IsPushChannel
	{
		get
		{
			return _isPushChannel;
		}
		set
		{
			_isPushChannel = value;
		}
	}

	public Guid ChannelId
	{
		get
		{
			return _channelId;
		}
		set
		{
			_channelId = value;
		}
	}

	/// <summary>
	/// Leaves every field at its language default: FrameRate 0, StreamUrl and credentials null,
	/// IsVideoEnabled and IsUdpAllowed false, MaxRetries null. None of the values SetDefaults would
	/// give are applied.
	/// </summary>
	public RtspStreamSettings()
	{
	}

	public RtspStreamSettings(ConnectionParameters conParams)
	{
		// Neither step sets DeviceAddress, ProfileName, StreamIndex, StreamType, ChannelNumber or
		// IsAutoReconnectEnabled, so those stay at their language defaults until the caller
		// assigns them.
		SetDefaults();
		InitFromConParams(conParams);
	}

	public RtspStreamSettings(ConnectionParameters conParams, SubStreamParameters subParams)
	{
		SetDefaults();
		InitFromConParams(conParams);
		// Runs after SetDefaults, so the sub-stream format replaces the default VideoFormat.
		VideoFormat = subParams.StreamFormat;
	}

	private void SetDefaults()
	{
		// Starts at 15 frames per second with video on and audio off; the encoding name is cleared
		// through the field because EncodingFormat has no value for "none".
		FrameRate = 15;
		_encodingName = string.Empty;
		StreamUrl = RtspDefaults.StreamUrl;
		IsAudioEnabled = false;
		IsVideoEnabled = true;
		SoundBitOrder = default(GBitOrder);
		MaxRetries = null;
		// TCP-only is the default connection order even though UDP is allowed below; this class
		// does not tie the two settings together.
		ConnectionOrder = RtspProtocolConnectionOrder.OnlyTCP;
		VideoFormat = default(VideoStreamFormats);
		IsUdpAllowed = true;
		IsHeartbeatEnabled = true;
		IsFrameDropEnabled = true;
		IsRecordingEnabled = true;
	}

	/// <summary>
	/// Copies only credentials, transport flags and the channel id. conParams must not be null,
	/// because each line dereferences it and would throw NullReferenceException.
	/// </summary>
	private void InitFromConParams(ConnectionParameters conParams)
	{
		Login = conParams.Login;
		Password = conParams.Password;
		IsNarrowBandwidth = conParams.IsNarrow;
		IsIpv6Enabled = conParams.IsIpv6Enabled;
		IsPushChannel = conParams.PushDeviceChannel;
		ChannelId = conParams.Id;
	}
}
