/*
 * Implements the client side of an RTSP session over an abstract transport and then hands the
 * negotiated channels to an RTP receiver. Open runs a fixed handshake: InitializeConnection, then
 * OPTIONS, DESCRIBE, the SETUP requests the resolved stream type needs, and finally PLAY. Each
 * step builds a request, sends it through ExchangeCommand (which uses the derived class's
 * SendCommand and ReceiveResponse), and parses the reply. On a 401 the parser picks an
 * authentication scheme and the step is retried once with an Authorization header. All session
 * state (CSeq counter, interleaved channel counter, session id, digest challenge, request URL)
 * lives in the shared StreamInfo object, so requests must be built in handshake order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Basic;
using Basic.Data;
using Basic.Exceptions;
using Basic.Protocols.RtspRtp.Rtsp;

/// <summary>
/// RTSP listener base
/// </summary>
public abstract class RtspConnectionBase
{
	/// <summary>
	/// Settings object kept for the whole connection lifetime; later requests read BufferSize,
	/// Range and UseNalUnitValidation from it.
	/// </summary>
	protected RtspStreamSettings ConnectionParams;

	#region Settings

	protected string Host;
	protected int Port;
	protected string MediaPath;

	protected bool IsNarrowBandwidth;

	protected bool UseInterleaved;
	
	/// <summary>
	/// Passed as the msec argument to ReceiveResponse for every command in the handshake.
	/// </summary>
	protected int ResponseTimeout = 1000;
	
	/// <summary>
	/// CR LF CR LF, the blank line that ends an RTSP header block; ReadResponseBytes searches for
	/// it to find where the headers stop.
	/// </summary>
	protected byte[] HeaderTerminator = new byte[] { 0x0D, 0x0A, 0x0D, 0x0A };

	protected string Login;
	protected string Password;
	/// <summary>
	/// Starts as the default value and is changed only by the 401 handling in the OPTIONS and
	/// DESCRIBE parsers; any value other than None makes every later request carry an Authorization
	/// header.
	/// </summary>
	protected AuthenticationType AuthType;

	protected abstract string ProtocolName { get; }
	protected abstract string HostAddress { get; }
	protected SdpTrackParser StreamInfo;
	/// <summary>
	/// Transport hooks supplied by derived classes; ExchangeCommand calls SendCommand and then
	/// ReceiveResponse, and treats false, null or empty as failure.
	/// </summary>
	protected abstract bool SendCommand(string request, RtspCommandType commandType);
	protected abstract string ReceiveResponse(int msec, RtspCommandType commandType);
	protected abstract bool InitializeConnection();

	public SdpTrackParser CurrentStreamInfo => StreamInfo;

	public AuthenticationType CurrentAuthType => AuthType;

	#endregion

	/// <summary>
	/// A null settings object throws ConnectionException; otherwise InitializeSettings copies the
	/// settings and creates StreamInfo, so StreamInfo is non-null once construction finishes.
	/// </summary>
	protected RtspConnectionBase(RtspStreamSettings settings)
	{
		if (settings == null)
		{
			throw new ConnectionException("Параметры подключения RTSP отсутствуют");
		}

        InitializeSettings(settings);
	}

	/// <summary>
	/// Gets/sets a target network stream type
	/// </summary>
	public NetworkStreamType StreamType
	{
		// Delegates to StreamInfo, so the value seen here is whatever the DESCRIBE processing or a
		// caller last stored there.
		get { return StreamInfo.ResolvedStreamType; }
		set { StreamInfo.ResolvedStreamType = value; }
	}

	public abstract Stream AudioStream { get; }

    public abstract Stream VideoStream { get; }
    public abstract Stream MetadataStream { get; }

	/// <summary>
	/// Encodes the request as UTF-8 and writes it in one call; a null stream or empty request
	/// returns false without writing, and any write exception is logged with credentials masked and
	/// reported as false.
	/// </summary>
	protected static bool WriteRequest(Stream stream, string request, RtspCommandType commandType)
	{
		try
		{
			if (stream == null || string.IsNullOrEmpty(request))
			{
				return false;
			}

			var data = Encoding.UTF8.GetBytes(request);
			stream.Write(data, 0, data.Length);

			return true;
		}
		catch (Exception ex)
		{
            LogFacade.LogDebugException(ex, "Ошибка при посылке данных камере по протоколу RTSP: \n" + HideCredentials(request));
		}

		return false;
	}
    
    /// <summary>
    /// Returns the decoded response text, or null when the stream is null or reading throws.
    /// </summary>
    protected static string ReadResponse(Stream stream, byte[] terminator, int timeout, RtspCommandType commandType, bool readFullResponse = false)
	{
		try
		{
			if (stream == null)
			{
				LogFacade.LogDebugMessage("Error while trying to read response. RTSP stream is null.");

				return null;
			}

			byte[] response;

			int readCount;

			// TEARDOWN takes a single Read of at most 100 bytes and does not wait for a full
			// header block.
			if (commandType == RtspCommandType.Teardown)
			{
				response = new byte[100];
				readCount = stream.Read(response, 0, 100);
			}
			else
			{
				// Every other command reads in chunks of 5120 bytes until the headers and body are
				// complete.
				var readSize = 5120;

				if (commandType == RtspCommandType.Play && !readFullResponse)
				{
					readSize = 1; // первый байт нужен для того, что провериться это сообщение или нет (RTSP или RTP)
				}

				// In the PLAY case with readSize 1, ReadResponseBytes pulls one byte per Read call
				// and still stops at the end of headers plus Content-Length.
				response = ReadResponseBytes(stream, terminator, readSize, out readCount);
			}

			// Only the readCount bytes actually received are decoded; the rest of the buffer is
			// ignored.
			return Encoding.UTF8.GetString(response, 0, readCount);
		}
		catch (Exception ex)
		{
			LogFacade.LogDebugException(ex, "Ошибка при чтении данных с камеры по протоколу RTSP при установлении соединения.");
		}

		return null;
	}

	/// <summary>
	/// Reads until the stream returns 0 or the message is complete; returns the raw buffer, and
	/// totalRead says how many of its bytes are valid.
	/// </summary>
	private static byte[] ReadResponseBytes(Stream stream, byte[] terminator, int readSize, out int totalRead)
	{
		// The starting capacity is 100 KiB; it is doubled as needed so the next Read of readSize
		// bytes always fits after readBytesTotalCount.
		var content = new byte[102400];

		int contentLength = -1;

		int readBytesTotalCount = 0;

		int readBytesInStreamIteration;

	    // Each Read appends at readBytesTotalCount, so partial reads across iterations build one
	    // contiguous message.
	    while ((readBytesInStreamIteration = stream.Read(content, readBytesTotalCount, readSize)) > 0)
		{
			readBytesTotalCount += readBytesInStreamIteration;

			// увеличиваем размер буфера в случае необходимости
			while (readBytesTotalCount + readSize > content.Length)
			{
				// For example, with 102000 bytes held and readSize 5120, 107120 exceeds 102400, so
				// the buffer grows to 204800.
				Array.Resize(ref content, content.Length * 2);
			}

	        // -1 means the end of the headers has not been found yet; once Content-Length is
	        // known, later iterations only compare the byte count.
	        if (contentLength == -1)
	        {
	            // headerLength is the offset of the first CR LF CR LF, i.e. the length of the
	            // header text without the terminator.
	            int headerLength = ByteSearch.IndexOf(content, terminator, 0, readBytesTotalCount);

	            // Zero or negative means no terminator yet (or one at offset 0), so reading
	            // continues.
	            if (headerLength <= 0) continue;

	            string headerValueFromResponse = Encoding.UTF8.GetString(content, 0, headerLength);
	            string pattern = @"Content-Length\s*:\s*(?<value>\d+)";

	            var match = Regex.Match(headerValueFromResponse, pattern, RegexOptions.IgnoreCase);

	            int parsedValue;

	            // A missing, non-numeric or zero Content-Length ends reading as soon as the
	            // headers are complete.
	            if (!int.TryParse(match.Groups["value"].Value, out parsedValue) || parsedValue == 0)
	            {
	                break;
	            }

	            // Total expected size: for example, headers ending at offset 120 with
	            // Content-Length 300 and a 4-byte terminator give 424 bytes.
	            contentLength = headerLength + parsedValue + terminator.Length;

	            if (readBytesTotalCount >= contentLength)
	            {
	                break;
	            }
	        }
	        else if (readBytesTotalCount >= contentLength)
	        {
	            break;
	        }
	    }

	    // A stream that returns 0 before the message is complete still yields whatever was read.
	    totalRead = readBytesTotalCount;

		return content;
	}

	/// <summary>
	/// Called only from the constructor, so the virtual CreateRtspStreamInfo runs before any
	/// derived constructor body.
	/// </summary>
	private void InitializeSettings(RtspStreamSettings settings)
	{
		ConnectionParams = settings;

		Login = settings.Login;
		Password = settings.Password;

		Host = settings.Host;
		Port = settings.Port;
		MediaPath = settings.MediaPath;

		IsNarrowBandwidth = settings.IsNarrowBandwidth;
		UseInterleaved = settings.IsInterleaved;

		// The parser type depends on the configured video format; an unsupported format throws
		// here, so the connection object is never built.
		StreamInfo = CreateRtspStreamInfo(ConnectionParams.VideoFormat);

		StreamInfo.IsMetadataEnabled = false;

		// Copies host, port, media path, interleave flag, login and password into StreamInfo
		// properties under the names shown here.
		StreamInfo.SessionName = Host;
		StreamInfo.StreamNumber = Port;
		StreamInfo.IsIpv6Enabled = UseInterleaved;
		StreamInfo.VideoCodecLine = MediaPath;
		StreamInfo.ContentBase = Login;
		StreamInfo.AuthorizationHeader = Password;

		StreamInfo.StreamOptions = settings.StreamOptions;
		StreamInfo.IsRtpStarted = settings.IsRtpStarted;
		StreamInfo.HasMetadata = settings.HasMetadata;
		StreamInfo.RequestedStreamType = settings.StreamType;

		// Resets StreamFlags to the default value of StateFlags for a fresh connection.
		StreamInfo.StreamFlags = default(StateFlags);
		StreamInfo.KeepRequestUrl = settings.KeepRequestUrl;

		StreamInfo.LastSdpResponse = string.Format("rtsp://{0}:{1}{2}", Host, Port, MediaPath);

		// Runs after all the copies above, so ApplySettings sees StreamInfo already filled in.
		StreamInfo.ApplySettings(ConnectionParams);
	}

	/// <summary>
	/// Chooses the SDP/track parser for the configured codec; MJPEG and Jpeg share one handler, and
	/// any other value throws ConnectionException. Overrides run during base construction, so they
	/// must not depend on state set in a derived constructor body.
	/// </summary>
	protected virtual SdpTrackParser CreateRtspStreamInfo(Gardalor.Config.VideoStreamFormats videoFormat)
	{
		SdpTrackParser parser;
		switch (videoFormat)
		{
			case	Gardalor.Config.VideoStreamFormats.H264:
				parser = new H264SdpMediaParser(ConnectionParams.UseNalUnitValidation);
				break;

			case	Gardalor.Config.VideoStreamFormats.Mpeg4:
				parser = new Mpeg4FormatHandler();
				break;

			// A channel's MJPEG video comes as RTP's JPEG pictures.
			case	Gardalor.Config.VideoStreamFormats.MJPEG:
			case	Gardalor.Config.VideoStreamFormats.Jpeg:
				parser = new JpegFormatHandler();
				break;

			case	Gardalor.Config.VideoStreamFormats.H265:
				parser = new HevcFormatHandler();
				break;

			default:
				throw new ConnectionException("Не выбран видеоформат при попытке подключения RTSP {4A43C137-9023-441F-A54B-65ED93BA91A6}");
		}

		return parser;
	}

	/// <summary>
	/// Authentication support status
	/// </summary>
	public bool HasCredentials => !(string.IsNullOrEmpty(Login) && string.IsNullOrEmpty(Password));

	/// <summary>
	/// Making connection to remote device
	/// </summary>
	public virtual bool Open()
	{
		// UnauthorizedException and StreamFormatException are rethrown to the caller; every other
		// exception is logged and turned into a false result.
		try
		{
			LogFacade.LogDebugMessage(string.Format("Initiating RTSP connection over {0}", ProtocolName));

			return RunHandshake();
		}
		catch (Gardalor.IpDevices.Exceptions.UnauthorizedException)
		{
			throw;
		}
        catch (StreamFormatException)
        {
            throw;
        }
		catch (Exception ex)
		{
			LogFacade.LogDebugException(ex, "Не удалось подключиться по RTSP");
		}

		return false;
	}

	/// <summary>
	/// The order matters: each SETUP consumes the next interleaved channel pair and the CSeq
	/// counter in sequence, and PLAY needs the session id and request URL produced by the earlier
	/// steps.
	/// </summary>
	private bool RunHandshake()
	{
        // The transport must be ready before any request is sent; failure here stops the handshake
        // at once.
        if (!InitializeConnection())
        {
            LogFacade.LogDebugMessage(string.Format("RTSP-{0} Connection failed at Initialization.", ProtocolName));
                return false;
        }

        // OPTIONS
        if (!SendOptions() && !InitializeConnection())
        {
            // Reached only when OPTIONS failed and a fresh InitializeConnection also failed; if
            // the reconnect succeeds, the handshake goes on to DESCRIBE without a successful
            // OPTIONS.
            return false;
        }

        // DESCRIBE
        if (!SendDescribe())
        {
            return false;
        }

        // DESCRIBE processing has to leave a usable stream type; None means no track can be set
        // up, so the handshake stops before any SETUP.
        if (StreamType == NetworkStreamType.None)
        {
            LogFacade.LogDebugMessage(string.Format("RTSP-{0} Connection failed at deciding supported stream to SETUP.", ProtocolName));
                return false;
        }

        // SETUP VIDEO
        if (IsVideoRequested() && !SendSetupVideo())
        {
            return false;
        }

		// SETUP AUDIO
		if (IsAudioRequested() && !SendSetupAudio())
        {
            return false;
        }

        // SETUP AUDIO OUTPUT
        if (StreamType == NetworkStreamType.AudioOutput && !SendSetupAudioOutput())
        {
            return false;
        }

		// SETUP METADATA
		if (IsMetadataRequested() && !SendSetupMetadata())
        {
            return false;
        }

        // PLAY
        return SendPlay();
	}

	/// <summary>
	/// True for the four stream types that include video; it decides whether SETUP VIDEO is sent.
	/// </summary>
	private bool IsVideoRequested()
	{
		return StreamType == NetworkStreamType.VideoAndAudio ||
            StreamType == NetworkStreamType.VideoOnly ||
            StreamType == NetworkStreamType.VideoAndAudioAndMetadata ||
            StreamType == NetworkStreamType.VideoAndMetadata;
	}

    /// <summary>
    /// True for the three stream types that include audio; AudioOutput is not one of them.
    /// </summary>
    private bool IsAudioRequested()
    {
        return StreamType == NetworkStreamType.VideoAndAudio ||
			   StreamType == NetworkStreamType.AudioOnly ||
			   StreamType == NetworkStreamType.VideoAndAudioAndMetadata;
    }

    /// <summary>
    /// True for MetadataOnly and the two video-plus-metadata types.
    /// </summary>
    private bool IsMetadataRequested()
    {
        return StreamType == NetworkStreamType.MetadataOnly ||
               StreamType == NetworkStreamType.VideoAndMetadata ||
               StreamType == NetworkStreamType.VideoAndAudioAndMetadata;
    }

	/// <summary>
	/// Sending TEARDOWN command
	/// </summary>
	public virtual bool Teardown()
	{
		// Any exception from building, sending or parsing TEARDOWN is logged and reported as
		// false.
		try
		{
			return SendTeardown();
		}
		catch (Exception ex)
		{
			LogFacade.LogDebugException(ex, "Error while sending TEARDOWN request.");
		}

		return false;
	}

    /// <summary>
	/// Посылка запроса OPTIONS и обработка его ответа
	/// </summary>
	protected bool SendOptions()
	{
		// The request is built before the send, so CSeq is taken from StreamInfo.ChannelCount at
		// this point.
		var request = BuildOptionsRequest();

		LogFacade.LogDebugMessage("Начинается отправление OPTIONS." + Environment.NewLine + "Запрос: " + HideCredentials(request));

        string response = string.Empty;

		if (!ExchangeCommand(request, out response, ResponseTimeout, RtspCommandType.Options))
		{
			return false;
		}

		LogFacade.LogDebugMessage("Принят ответ на запрос OPTIONS." + Environment.NewLine + "Ответ: " + response);

		var result = ProcessOptionsResponse(response);

		// A false result with AuthType now set means the camera answered 401 and the parser chose
		// a scheme; the request is rebuilt so the retry has a new CSeq and an Authorization
		// header. Only one retry is made.
		if (result == false && AuthType != AuthenticationType.None)
		{
			request = BuildOptionsRequest();

			LogFacade.LogDebugMessage("Начинается отправление OPTIONS." + Environment.NewLine + "Запрос: " + HideCredentials(request));

			if (!ExchangeCommand(request, out response, ResponseTimeout, RtspCommandType.Options))
			{
				return false;				

			}

			LogFacade.LogDebugMessage("Принят ответ на запрос OPTIONS." + Environment.NewLine + "Ответ: " + response);

			result = ProcessOptionsResponse(response);
		}

		return result;
	}

	/// <summary>
	/// Построение запроса OPTIONS
	/// </summary>
	protected virtual string BuildOptionsRequest()
	{
		// Uses HostAddress from the derived class rather than the full media URL.
		string request;

	    // ChannelCount is read for CSeq and then incremented, so each built request gets the next
	    // number, e.g. OPTIONS 1, DESCRIBE 2, SETUP 3.
	    request = string.Format("OPTIONS rtsp://{0} RTSP/1.0\r\n", HostAddress)
			+ string.Format("CSeq: {0}\r\n", StreamInfo.ChannelCount++)
			+ string.Format("User-Agent: {0}\r\n", StreamInfo.ServerName);

		if (AuthType != AuthenticationType.None)
		{
			var authorization = BuildAuthorizationHeader("OPTIONS");

			request += authorization;
		}

		request += "\r\n";

		return request;
	}

	protected virtual bool ParseOptionsResponse(string response)
	{
		// The status code is the text between "RTSP/1.0" and the following space, e.g. "200" from
		// "RTSP/1.0 200 OK".
		var statusString = TextParser.ExtractBetweenChars(response, "RTSP/1.0", new[] { ' ' }, new[] { ' ' });

		// A response with no status token here counts as success, unlike DESCRIBE and IsStatusOk,
		// which treat it as failure.
		if (string.IsNullOrEmpty(statusString)) { return true; }

		// A non-numeric token throws FormatException, which reaches the caller of SendOptions.
		int statusCode = Convert.ToInt32(statusString);

	    switch (statusCode)
		{
			case 401:
				// ResolveAuthType throws UnauthorizedException if a digest scheme was already in
				// use, so a second 401 after digest ends the handshake through Open's rethrow.
				var result = ResolveAuthType(response, AuthType);
				AuthType = result;

				// The digest challenge is parsed from this 401 response and stored so
				// BuildAuthorizationHeader can use its realm and nonce on the retry.
				if (AuthenticationTypeExtensions.IsDigestAuthentication(result))
				{
					var connection = string.Format("rtsp://{0}", HostAddress);
				    StreamInfo.Challenge = new DigestChallenge(response, connection);
				}

				return false;

			case 200:
				// The method list is searched anywhere in the response, case-insensitively, to
				// record GET_PARAMETER support in StreamInfo.
				if (response.IndexOf("GET_PARAMETER", StringComparison.InvariantCultureIgnoreCase) != -1)
				{
					StreamInfo.SupportsGetParameter = true;
				}

				return true;
		}

		// Any status other than 200 or 401 fails OPTIONS without changing AuthType, so no retry
		// follows.
		return false;
	}

	/// <summary>
	/// Посылка запроса DESCRIBE и обработка его ответа
	/// </summary>
	protected bool SendDescribe()
	{
		// DESCRIBE follows the same send, parse and single retry on 401 pattern as OPTIONS.
		var request = BuildDescribeRequest();

		LogFacade.LogDebugMessage("Начинается отправление DESCRIBE." + Environment.NewLine + "Запрос: " + HideCredentials(request));
	    string response;
		if (!ExchangeCommand(request, out response, ResponseTimeout, RtspCommandType.Describe))
		{
			return false;
		}

		LogFacade.LogDebugMessage("Принят ответ на запрос DESCRIBE." + Environment.NewLine + "Ответ: " + response);

		var result = ProcessDescribeResponse(response);

		// The retry happens only after a 401 set AuthType; on success ProcessDescribeResponse
		// passes the SDP body to StreamInfo.ConfigureStreams.
		if (!result && AuthType != AuthenticationType.None)
		{
            request = BuildDescribeRequest();

			LogFacade.LogDebugMessage("Начинается отправление DESCRIBE." + Environment.NewLine + "Запрос: " + HideCredentials(request));

			if (!ExchangeCommand(request, out response, ResponseTimeout, RtspCommandType.Describe))
			{
				return false;
			}

			LogFacade.LogDebugMessage("Принят ответ на запрос DESCRIBE." + Environment.NewLine + "Ответ: " + response);
			
			result = ProcessDescribeResponse(response);
		}

		return result;
	}

	private void UpdateRequestUrl()
	{
		// With KeepRequestUrl set, the URL from InitializeSettings (with port and query) is used
		// for SETUP, PLAY and TEARDOWN.
		if (!StreamInfo.KeepRequestUrl)
		{
			var mediaPathMarkIndex = MediaPath.IndexOf('?');
			string path = MediaPath;
			if (mediaPathMarkIndex != -1)
			{
				path = MediaPath.Substring(0, mediaPathMarkIndex);
			}

			StreamInfo.LastSdpResponse = string.Format("rtsp://{0}{1}", Host, path);
		}
	}

	/// <summary>
	/// Построение запроса DESCRIBE
	/// </summary>
	protected virtual string BuildDescribeRequest()
	{
	    // Adds Accept: application/sdp so the reply body is an SDP description for
	    // ConfigureStreams.
	    var request
			= string.Format("DESCRIBE rtsp://{0} RTSP/1.0\r\n", HostAddress)
			+ string.Format("CSeq: {0}\r\n", StreamInfo.ChannelCount++)
			+ string.Format("User-Agent: {0}\r\n", StreamInfo.ServerName)
			+ "Accept: application/sdp\r\n";

		if (AuthType != AuthenticationType.None)
		{
			var authorization = BuildAuthorizationHeader("DESCRIBE");

			request += authorization;
		}

		request += "\r\n";

		return request;
	}

    protected virtual bool ParseDescribeResponse(string response)
	{
		var statusString = TextParser.ExtractBetweenChars(response, "RTSP/1.0", new[] { ' ' }, new[] { ' ' });

		// An empty status token fails DESCRIBE; a null token would reach Convert.ToInt32, which
		// returns 0 for null and so also gives false.
		if (statusString == string.Empty) { return false; }

		int statusCode = Convert.ToInt32(statusString);

	    switch (statusCode)
		{
			case 401:
				var result = ResolveAuthType(response, AuthType);
				AuthType = result;

				if (AuthenticationTypeExtensions.IsDigestAuthentication(result))
				{
					var connection = string.Format("rtsp://{0}", HostAddress);
					StreamInfo.Challenge = new DigestChallenge(response, connection);
				}

				return false;

			case 200:
				return true;
		}

		return false;
	}

	protected bool SendSetupVideo()
	{
		// Called before every SETUP, so the base URL used by ResolveTrackUri reflects
		// KeepRequestUrl.
		UpdateRequestUrl();
		var request = BuildSetupVideoRequest();

		LogFacade.LogDebugMessage("Начинается отправление SETUP VIDEO." + Environment.NewLine + "Запрос: " + HideCredentials(request));
        string response;
        if (!ExchangeCommand(request, out response, ResponseTimeout, RtspCommandType.SetupVideo))
		{
			return false;
		}

		LogFacade.LogDebugMessage("Принят ответ на запрос SETUP VIDEO." + Environment.NewLine + "Ответ: " + response);

		return ProcessSetupVideoResponse(response);
	}

	/// <summary>
	/// Построение запроса SETUP VIDEO
	/// </summary>
	protected virtual string BuildSetupVideoRequest()
	{
		// Uses the track's control path when it is non-empty, or else appends the video track id
		// to the request URL.
		var endpoint = ResolveTrackUri(
			StreamInfo.VideoControlPath,
			StreamInfo.LastSdpResponse,
			StreamInfo.TrackId);

		// Each SETUP takes the next two interleaved channel numbers: with the counter at 0, video
		// gets 0-1, then audio 2-3 and metadata 4-5, depending on which are sent.
		var additional = string.Format("Transport: RTP/AVP/TCP;unicast;interleaved={0}-{1}\r\n", StreamInfo.JitterBufferSize++, StreamInfo.JitterBufferSize++);
		// The Blocksize header is added only to the video SETUP and only when BufferSize is
		// non-zero.
		if (ConnectionParams.BufferSize != 0)
		{
			additional += string.Format("Blocksize: {0}\r\n", ConnectionParams.BufferSize);
		}

		return BuildSetupRequest(endpoint, additional);
	}
	
	protected virtual bool ParseSetupVideoResponse(string response)
	{
		// Only a 200 status passes; ProcessSetupVideoResponse then lets
		// StreamInfo.ParseSetupResponse read the transport and session details.
		return IsStatusOk(response);
	}

	protected bool SendSetupAudio()
	{
		UpdateRequestUrl();
		var request = BuildSetupAudioRequest();

		LogFacade.LogDebugMessage("Начинается отправление SETUP AUDIO." + Environment.NewLine + "Запрос: " + HideCredentials(request));
	    string response;
		if (!ExchangeCommand(request, out response, ResponseTimeout, RtspCommandType.SetupAudio))
		{
			return false;
		}

		LogFacade.LogDebugMessage("Принят ответ на запрос SETUP AUDIO." + Environment.NewLine + "Ответ: " + response);

		return ProcessSetupAudioResponse(response);
	}

	protected bool SendSetupAudioOutput()
	{
		// The base builder returns an empty string, so without an override the request sent is
		// empty and WriteRequest reports failure.
		UpdateRequestUrl();
		var request = BuildSetupAudioOutputRequest();

		LogFacade.LogDebugMessage("Начинается отправление SETUP AUDIO OUTPUT." + Environment.NewLine + "Запрос: " + HideCredentials(request));
	    string response;
		// The AUDIO command type is passed here too, so the transport reads this reply the same
		// way as an audio SETUP reply.
		if (!ExchangeCommand(request, out response, ResponseTimeout, RtspCommandType.SetupAudio))
		{
			return false;
		}

		LogFacade.LogDebugMessage("Принят ответ на запрос SETUP AUDIO OUTPUT." + Environment.NewLine + "Ответ: " + response);

		if (StreamType == NetworkStreamType.AudioOutput && !ProcessSetupAudioOutputResponse(response))
		{
			return false;
		}

		return ProcessSetupAudioOutputResponse(response);
	}

	protected virtual string BuildSetupAudioOutputRequest()
	{
		return string.Empty;
	}

	/// <summary>
	/// Построение запроса SETUP AUDIO
	/// </summary>
	protected virtual string BuildSetupAudioRequest()
	{
		// Same URL rule as video, using the audio control path and AudioTrackId.
		var endpoint = ResolveTrackUri(
			StreamInfo.AudioControlPath,
			StreamInfo.LastSdpResponse,
			StreamInfo.AudioTrackId);

		// No Blocksize header is added for audio.
		var additional = string.Format("Transport: RTP/AVP/TCP;unicast;interleaved={0}-{1}\r\n", StreamInfo.JitterBufferSize++, StreamInfo.JitterBufferSize++);

		return BuildSetupRequest(endpoint, additional);
	}

	/// <summary>
	/// Обработка ответа камеры на запрос SETUP AUDIO OUTPUT
	/// </summary>
	protected virtual bool ParseSetupAudioOutputResponse(string response)
	{
		return IsStatusOk(response);
	}

	protected bool SendSetupMetadata()
	{
		UpdateRequestUrl();
		var request = BuildSetupMetadataRequest();

		LogFacade.LogDebugMessage("Начинается отправление SETUP METADATA." + Environment.NewLine + "Запрос: " + HideCredentials(request));
	    string response;
		if (!ExchangeCommand(request, out response, ResponseTimeout, RtspCommandType.SetupMetadata))
		{
			return false;
		}

		LogFacade.LogDebugMessage("Принят ответ на запрос SETUP METADATA." + Environment.NewLine + "Ответ: " + response);

		return ProcessSetupMetadataResponse(response);
	}

	/// <summary>
	/// Построение запроса SETUP METADATA
	/// </summary>
	protected virtual string BuildSetupMetadataRequest()
	{
		// Same URL rule as video, using the metadata control path and MetadataTrackId.
		var endpoint = ResolveTrackUri(
			StreamInfo.MetadataControlPath,
			StreamInfo.LastSdpResponse,
			StreamInfo.MetadataTrackId);

		var additional = string.Format("Transport: RTP/AVP/TCP;unicast;interleaved={0}-{1}\r\n", StreamInfo.JitterBufferSize++, StreamInfo.JitterBufferSize++);

		return BuildSetupRequest(endpoint, additional);
	}

	/// <summary>
	/// Посылка запроса PLAY и обработка его ответа
	/// </summary>
	protected virtual bool SendPlay()
	{
		var request = BuildPlayRequest();

		LogFacade.LogDebugMessage("Начинается отправление PLAY." + Environment.NewLine + "Запрос: " + HideCredentials(request));
	    string response;
		if (!ExchangeCommand(request, out response, ResponseTimeout, RtspCommandType.Play))
		{
			return false;
		}

		LogFacade.LogDebugMessage("Принят ответ на запрос PLAY." + Environment.NewLine + "Ответ: " + response);

		return ParsePlayResponse(response);
	}

	/// <summary>
	/// Построение запроса PLAY
	/// </summary>
	protected virtual string BuildPlayRequest()
	{
        // Without a configured Range, playback requests from the start in NPT form; with one, it
        // becomes "clock=" followed by the configured text.
        string dateTimeFormat = "npt=0.000-";

        if (!string.IsNullOrEmpty(ConnectionParams.Range))
        {
            dateTimeFormat = string.Format("clock={0}", ConnectionParams.Range);
        }

		// PLAY and TEARDOWN address the request URL held in LastSdpResponse and carry the Session
		// header unconditionally, even if SessionId is empty.
		var request = string.Format("PLAY {0} RTSP/1.0\r\n", StreamInfo.LastSdpResponse)
			+ string.Format("CSeq: {0}\r\n", StreamInfo.ChannelCount++)
			+ string.Format("User-Agent: {0}\r\n", StreamInfo.ServerName)
			+ string.Format("Session: {0}\r\n", StreamInfo.SessionId)
            + string.Format("Range: {0}\r\n", dateTimeFormat);

		if (AuthType != AuthenticationType.None)
		{
			var authorization = BuildAuthorizationHeader("PLAY");

			request += authorization;
		}

		request += "\r\n";

		return request;
	}

	protected virtual bool ParsePlayResponse(string response)
	{
		return IsStatusOk(response);
	}
	
	/// <summary>
	/// Посылка запроса TEARDOWN и обработка его ответа
	/// </summary>
	protected bool SendTeardown()
	{
		// The response is read through the TEARDOWN path of ReadResponse, a single short Read.
		var request = BuildTeardownRequest();

		LogFacade.LogDebugMessage("Начинается отправление TEARDOWN." + Environment.NewLine + "Запрос: " + HideCredentials(request));
	    string response;
		if (!ExchangeCommand(request, out response, ResponseTimeout, RtspCommandType.Teardown))
		{
			return false;
		}

		LogFacade.LogDebugMessage("Принят ответ на запрос TEARDOWN." + Environment.NewLine + "Ответ: " + response);

		return ParseTeardownResponse(response);
	}

	/// <summary>
	/// Построение запроса TEARDOWN
	/// </summary>
	protected virtual string BuildTeardownRequest()
	{
		// Uses the same URL and session id as PLAY so the server can match the teardown to the
		// session.
		var request = string.Format("TEARDOWN {0} RTSP/1.0\r\n", StreamInfo.LastSdpResponse)
			+ string.Format("CSeq: {0}\r\n", StreamInfo.ChannelCount++)
			+ string.Format("User-Agent: {0}\r\n", StreamInfo.ServerName)
			+ string.Format("Session: {0}\r\n", StreamInfo.SessionId);

		if (AuthType != AuthenticationType.None)
		{
			var authorization = BuildAuthorizationHeader("TEARDOWN");

			request += authorization;
		}

		request += "\r\n";

		return request;
	}

	protected virtual bool ParseTeardownResponse(string response)
	{
		return IsStatusOk(response);
	}

	protected bool ExchangeCommand(string request, out string response, int timeout, RtspCommandType commandType)
	{
        // The out value is empty when sending fails before any response is read.
        response = string.Empty;

		try
		{
			if (!SendCommand(request, commandType))
			{
				LogFacade.LogDebugMessage("Неудача при посылке сообщения " + commandType + " камере по протоколу RTSP.");
				return false;
			}

			// A null or empty response counts as failure, so a silent timeout in ReceiveResponse
			// ends the step.
			if (string.IsNullOrEmpty(response = ReceiveResponse(timeout, commandType)))
			{
				LogFacade.LogDebugMessage("Неудача при приеме сообщения " + commandType + " с камеры по протоколу RTSP.");
				return false;
			}
		}
		catch (Exception ex)
		{
			// Exceptions from the derived transport are logged with the command name and reported
			// as false rather than rethrown.
			LogFacade.LogDebugException(ex, string.Format("Error with connection to camera. Failed command - {0}.", commandType));

			return false;
		}

		return true;
	}

	private bool ProcessOptionsResponse(string response)
	{
		// No extra processing beyond the overridable parse is done for OPTIONS.
		if (!ParseOptionsResponse(response)) { return false; }

		return true;
	}

	private bool ProcessDescribeResponse(string response)
	{
		if (!ParseDescribeResponse(response)) { return false; }

		// Status must be 200 first; only then does StreamInfo read the SDP body, and its result
		// decides DESCRIBE success.
		return StreamInfo.ConfigureStreams(response, false);
	}

	private bool ProcessSetupVideoResponse(string response)
	{
		if (!ParseSetupVideoResponse(response)) { return false; }

		// The status check comes first so StreamInfo only parses replies with status 200.
		return StreamInfo.ParseSetupResponse(response, false);
	}

	private bool ProcessSetupAudioResponse(string response)
	{
		if (!ParseSetupAudioResponse(response)) { return false; }

		// For audio, StreamInfo.ParseTransportHeader reads the reply after the status check.
		return StreamInfo.ParseTransportHeader(response, false);
	}

	protected virtual bool ParseSetupAudioResponse(string response)
	{
		return IsStatusOk(response);
	}

    private bool ProcessSetupAudioOutputResponse(string response)
	{
		if (!ParseSetupAudioOutputResponse(response)) { return false; }

		// For audio output, StreamInfo.ParseControlTransport reads the reply after the status
		// check.
		return StreamInfo.ParseControlTransport(response, false);
	}

	private bool ProcessSetupMetadataResponse(string response)
	{
		if (!ParseSetupMetadataResponse(response)) { return false; }

		// For metadata, StreamInfo.ParseSessionHeader reads the reply after the status check.
		return StreamInfo.ParseSessionHeader(response);
	}

	protected virtual bool ParseSetupMetadataResponse(string response)
	{
		return IsStatusOk(response);
	}

	/// <summary>
	/// Ожидание прихода новых данных
	/// </summary>
	[Obsolete("Устарело от 23.12.2013. Оставлено для совместимости со старыми реализациями", false)]
	public virtual void StartReceiving(
		ByteDataHandler videoHandler,	// Action for video frame
		ByteDataHandler audioHandler,	// Action for audio frame
		ByteDataHandler metadataHandler,	// Action for metadata frame
		Action<ByteDataChunk> frameHandler,			// Action for any frame come
		CancellationToken token)				// Cancellation token
	{
        // Builds one channel description per media kind included in the resolved stream type and
        // passes them all to a single interleaved receiver.
        var channelDescriptions = new List<RtpChannelDescription>();

        // Video uses the RTP and RTCP channel numbers StreamInfo holds for video, converted to
        // int.
        if (StreamInfo.ResolvedStreamType == NetworkStreamType.VideoAndAudio ||
			StreamInfo.ResolvedStreamType == NetworkStreamType.VideoOnly ||
			StreamInfo.ResolvedStreamType == NetworkStreamType.VideoAndAudioAndMetadata ||
			StreamInfo.ResolvedStreamType == NetworkStreamType.VideoAndMetadata)
        {
            var videoDescription = new RtpChannelDescription(
                Convert.ToInt32(StreamInfo.RtpChannel),
                Convert.ToInt32(StreamInfo.RtcpChannel),
                StreamInfo.VideoPayloadType, null, false, videoHandler, frameHandler);

            channelDescriptions.Add(videoDescription);
        }

        // Audio uses StreamInfo's SetupRtpChannel and SetupRtcpChannel pair.
        if (StreamInfo.ResolvedStreamType == NetworkStreamType.VideoAndAudio ||
			StreamInfo.ResolvedStreamType == NetworkStreamType.AudioOnly || 
			StreamInfo.ResolvedStreamType == NetworkStreamType.VideoAndAudioAndMetadata)
        {
            var audioDescription = new RtpChannelDescription(
                Convert.ToInt32(StreamInfo.SetupRtpChannel),
                Convert.ToInt32(StreamInfo.SetupRtcpChannel),
                StreamInfo.AudioPayloadType, null, false, audioHandler, frameHandler);

            channelDescriptions.Add(audioDescription);
        }

		// A metadata channel is added only for VideoAndMetadata and VideoAndAudioAndMetadata.
		if (StreamInfo.ResolvedStreamType == NetworkStreamType.VideoAndMetadata || StreamInfo.ResolvedStreamType == NetworkStreamType.VideoAndAudioAndMetadata)
        {
            var metadataDescription = new RtpChannelDescription(
                Convert.ToInt32(StreamInfo.SessionRtpChannel),
                Convert.ToInt32(StreamInfo.SessionRtcpChannel),
                StreamInfo.MetadataPayloadType, null, false, metadataHandler, frameHandler);

            channelDescriptions.Add(metadataDescription);
        }

		// If no description was added, for example for AudioOutput or MetadataOnly, receiving does
		// not start and an ApplicationException is thrown.
		if (channelDescriptions.Count > 0)
		{
            var settings = new RtpParserSettings(
                VideoStream,
                AudioStream,
                MetadataStream,
                channelDescriptions, StreamInfo, AuthType);

            var client = new InterleavedRtspReceiver();
            // The receiver gets the three media streams, the channel list, StreamInfo and the
            // current AuthType together in one settings object.
            client.InitializeParameters(settings);

            client.RunAsync(token);
		}
		else
		{
			throw new ApplicationException("Не удалось запустить прием данных по RTSP");
		}
	}

	protected string BuildAuthorizationHeader(string method)
	{
       // Uses the connection's current scheme, credentials and stored challenge.
       return BuildAuthorizationHeader(method, AuthType, Login, Password, StreamInfo);
	}

	public static string BuildAuthorizationHeader(string method, AuthenticationType authType, string login, string password, SdpTrackParser streamInfo)
	{
		// For any type other than the three handled below, the value stays empty and the header
		// reads "Authorization: " with nothing after it.
		var result = "";

		if (authType == AuthenticationType.Basic)
		{
			result = "Basic " + AuthenticationHelper.ComputeBasicAuthToken(login, password);
		}
		else if (authType == AuthenticationType.DigestNoneQop)
		{
			// Digest without qop takes realm, nonce, user name and opaque from the challenge
			// stored by the last 401.
			result = "Digest " + AuthenticationHelper.BuildDigestAuthorization(login, password, streamInfo.Challenge.Realm, streamInfo.Challenge.Nonce, method, streamInfo.Challenge.UserName, streamInfo.Challenge.Opaque);
		}
		else if (authType == AuthenticationType.DigestAuthQop)
		{
			var challenge = streamInfo.Challenge;
			// The nonce count is incremented before use, so each request signed under the same
			// challenge carries a new, higher count.
			var nonceCount = ++challenge.NonceCount;

			result = "Digest " + AuthenticationHelper.BuildDigestAuthorizationWithQop(login, password, challenge.Realm, challenge.Nonce, nonceCount, challenge.ClientNonce, challenge.Qop, method, challenge.UserName, challenge.Opaque);
		}

		// Returns a full header line with its own CR LF, ready to append to a request.
		return string.Format("Authorization: {0}\r\n", result);
	}

	protected static AuthenticationType ResolveAuthType(string response, AuthenticationType currentType)
	{
		// A 401 while digest is already in use means the credentials were rejected, so it throws
		// instead of choosing again.
		if (AuthenticationTypeExtensions.IsDigestAuthentication(currentType))
		{
			throw new Gardalor.IpDevices.Exceptions.UnauthorizedException();
		}

		// Only matches after position 0 count; the status line starts the response, so a real
		// scheme name is never at index 0.
		var basicIndex = response.IndexOf("Basic", StringComparison.Ordinal);
		var isBasicPresented = basicIndex > 0;

		var digestIndex = response.IndexOf("Digest", StringComparison.Ordinal);
		var isDigestPresented = digestIndex > 0;

		// Если плагину пришел ответ, что поддерживается как "Basic", так и "Digest" аутентификация
		if (isBasicPresented && isDigestPresented && basicIndex < digestIndex && currentType == AuthenticationType.None)
		{
			// When both schemes are offered and Basic appears first, Basic is chosen, but only on
			// the first 401.
			return AuthenticationType.Basic;
		}
		// Otherwise any Digest offer wins; the qop variant is chosen if "qop" appears anywhere in
		// the response.
		if (isDigestPresented)
		{
			return response.Contains("qop") ? AuthenticationType.DigestAuthQop : AuthenticationType.DigestNoneQop;
		}
		
		// Basic is accepted only as a first choice; a second 401 while already using Basic falls
		// through to the throw.
		if (isBasicPresented && currentType == AuthenticationType.None)
		{
			return AuthenticationType.Basic;
		}
		// No usable scheme was found, or Basic was already rejected.
		throw new Gardalor.IpDevices.Exceptions.UnauthorizedException();
	}

	protected static string ResolveTrackUri(string controlPath, string baseUrl, string trackId)
	{
	    string path;

		// Only an empty control path triggers the join; any other value is returned as it is.
		if (controlPath == "")
		{
			string address;
		    const string mark = "/";

			if (baseUrl.Substring(baseUrl.Length - 1) == mark)
			{
				address = trackId;
			}
			else
			{
				address = mark + trackId;
			}

			path = baseUrl + address;
		}
		else
		{
			path = controlPath;
		}

	    return path;
	}

	/// <summary>
	/// Построение запроса SETUP WITH PARAMETERS
	/// </summary>
	protected string BuildSetupRequest(string endpoint, string transport)
	{
		// Shared SETUP builder: the request line, CSeq and User-Agent come first, then any extra
		// headers and the transport line, then Session and Authorization when present.
		var request = string.Format("SETUP {0} RTSP/1.0\r\n", endpoint)
			+ string.Format("CSeq: {0}\r\n", StreamInfo.ChannelCount++)
			+ string.Format("User-Agent: {0}\r\n", StreamInfo.ServerName);

		// Hook for derived classes; the base returns an empty string, so nothing extra is added by
		// default.
		var additional = SetupExtraHeaders();

		request += additional + transport;

		// The first SETUP goes out without a Session header; later ones reuse the id StreamInfo
		// holds.
		if (!string.IsNullOrEmpty(StreamInfo.SessionId))
		{
			var session = string.Format("Session: {0}\r\n", StreamInfo.SessionId);

			request += session;
		}

		if (AuthType != AuthenticationType.None)
		{
			var authorization = BuildAuthorizationHeader("SETUP");

			request += authorization;
		}

		request += "\r\n";

		return request;
	}

	/// <summary>
	/// Overrides return complete header lines ending in CR LF, since the result is joined to the
	/// request as it is.
	/// </summary>
	protected virtual string SetupExtraHeaders()
	{
		return string.Empty;
	}

	protected bool IsStatusOk(string response)
	{
		// Only status 200 passes; a missing status fails, and a non-numeric token makes
		// Convert.ToInt32 throw to the caller.
		var statusString = TextParser.ExtractBetweenChars(response, "RTSP/1.0", new[] { ' ' }, new[] { ' ' });
		var result = statusString != string.Empty && Convert.ToInt32(statusString) == 200;

		if (!result)
		{
			LogBadResponse();
		}

		return result;
	}

	protected void LogBadResponse()
	{
		LogFacade.LogDebugMessage("Error while processing response. Response is empty or doesn't contain \"200 OK\".");
	}

	private static string HideCredentials(string request)
	{
		if (string.IsNullOrEmpty(request))
		{
			return request;
		}

		// Keeps "Authorization: " and the scheme word and replaces the rest of that line, e.g.
		// "Authorization: Basic abc" is logged as "Authorization: Basic ***".
		return Regex.Replace(request, @"(Authorization: *\S+ )[^\r\n]*", "$1***");
	}
}
