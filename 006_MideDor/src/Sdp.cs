using System;
using MideDor.DevCon.Acumen.Basic.RTP.Core;

/// <summary>
/// Holds the parse results shared by the reply parsers. The fields are public and are overwritten
/// on each parse.
/// </summary>
public abstract class RtspParserBase6
{
	public string InterleavedRtpChannel; //Номер канала для передачи видеоRTP-пакетов из сообщения SETUP (ответа Сервера)
	public string InterleavedRtcpChannel; //Номер канала для передачи RTCP-пакетов
	
	public int TransportClientRtpPort;
	public int TransportClientRtcpPort;
	public int TransportServerRtpPort;
	public int TransportServerRtcpPort;

	public int ParsedClientRtpPort;
	public int ParsedClientRtcpPort;
	public int ParsedServerRtpPort;
	public int ParsedServerRtcpPort;

	public string VideoTrackUrl; // используется при Setup для идентификации видетрека в SDP-заголовке
	public string AudioTrackUrl; // используется при Setup для идентификации аудиотрека в SDP-заголовке
	public string MetadataTrackUrl; // используется при Setup для идентификации метадататрека в SDP-заголовке
	public string ChannelPairStart;
	public string ChannelPairEnd;
	public string InterleavedChannelStart;
	public string InterleavedChannelEnd;


	public string SessionId; //индентификатор сессии
	public byte[] AudioFormatHeader;
    public string PendingHeaderValue;

    public RtspStreamType RequestedStreamType; // Режим работы Real Time Streaming Protocol 
	public RtspStreamType NegotiatedStreamType;

	public MediaStreamState2 MediaState;

	public int SessionTimeout; // Таймаут сессии
	public int ReconnectAttempts;

	public bool KeepAliveEnabled;
	public int BufferSize;
	public DigestAuthChallenge DigestChallenge; // Данные для проверок аутентификации


	/// <summary>
	/// These defaults remain when a reply has no audio or metadata payload type. A missing video
	/// payload type fails ParseSdp instead.
	/// </summary>
	public int VideoPayloadType = 96;	//96 Video
	public int AudioPayloadType = 97;	//97 Audio
	public int MetadataPayloadType = 69;	//69 Data

	public bool RequireTrackControl = true;
	public bool TrackControlEnabled = true;

	public string VideoTrackId;
	public string ContentBase;
	public string SdpOrigin;
	public string SdpConnection;
	/// <summary>
	/// Initialized to "" so they are non-null before any parse.
	/// </summary>
	public string VideoControlUrl = "";
	public string AudioControlUrl = "";
	public string MetadataControlUrl = "";

	public bool ConfigParsingEnabled = true;
	public string SdpSessionName;
	public bool VideoEnabled;
	public bool AudioEnabled;
	public string ServerAgent;

	public abstract bool ParseSdp(string response, bool option);
	public abstract bool ParseSetupResponse(string response, bool option);
	public abstract bool ParseTransportPorts(string response, bool option);
	public abstract bool ParseInterleavedChannels(string response, bool option);
	
}

/// <summary>
/// Login challenge fields are read from a header value such as realm="x", nonce="y", qop="auth".
/// </summary>
public class DigestAuthChallenge
{
	public string Realm; // Realm
	public string Nonce; // Nonce
	public string Method; // Username
	public string Uri; // Password
	public string Qop; // QOP string

	public string ResponseHash; // hash -- это итоговое произведение расчёта хэша
	public string Response; // Response - это кэш для отправки. Одно поле для одного конфига

	public DigestAuthChallenge(string realmNOnce, string userName, string passWord)
	{		
		 // Realm and nonce are the text between the quotes that follow their keys.
		 Realm = ConfigParser.ExtractValue(realmNOnce, @"realm=", new char[] { '"' }, new char[] { '"' });
		 Nonce = ConfigParser.ExtractValue(realmNOnce, @"nonce=", new char[] { '"' }, new char[] { '"' });
		// Qop stays null when the challenge has no "qop" in it.
		if (realmNOnce.Contains("qop"))
		{
			Qop = ConfigParser.ExtractValue(realmNOnce, @"qop=", new char[] { '"' }, new char[] { ',', '"' });
		}
		Method = userName;
		Uri = passWord;
		
	}
}
