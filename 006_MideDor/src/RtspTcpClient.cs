/*
 * Runs an RTSP client over one TCP control connection: it connects, sends text requests through
 * the shared stream helpers and reads the replies back as strings. It builds OPTIONS, DESCRIBE,
 * SETUP (video, audio, metadata), PLAY and TEARDOWN requests and checks the status code of each
 * reply. The builders share sessionState: CSeq, SessionId, BaseUrl, the control URLs and the
 * digest challenge. When a DESCRIBE reply is a 401, its check sets AuthScheme, so requests built
 * after that carry an Authorization header. The three SETUP requests ask for RTP over this same
 * TCP connection on interleaved channel pairs 0-1, 2-3 and 4-5.
 */
using System;
using System.Net.Sockets;
using MideDor.DevCon.Obdalix.Basic.RTP.Core;

public abstract class RtspTcpClient : RtspSession5
{
	/// <summary>
	/// The single TCP connection used for every request and reply. Connect replaces it, and it is
	/// null after a close or a failed connect, in which case SendRequest returns false and
	/// ReceiveResponse returns null.
	/// </summary>
	protected TcpClient ControlSocket;

	public RtspTcpClient(string host, string path, RtspStreamType streamType, string userName, int port, string password, bool enableAuthentication, bool enableKeepAlive) : base(host, path, streamType, userName, port, password, enableAuthentication, enableKeepAlive)
	{
	}

	public override bool StopSession()
	{
		// The base stop runs while the socket is still open. Its result stands unless closing the
		// socket throws.
		bool result = base.StopSession();
		try
		{
			if (ControlSocket != null)
			{
				ControlSocket.SendTimeout = 1;
				ControlSocket.ReceiveTimeout = 1;
				ControlSocket.Close();
				// Clearing the field makes later sends and reads take their null path, and stops
				// Connect or a second StopSession from closing the same socket again.
				ControlSocket = null;
			}
		}
		catch (Exception ex)
		{
			Logger.LogError2(ex, "");
			result = false;
		}
		return result;
	}

	protected override bool Connect()
	{
		try
		{
			// A socket left from an earlier attempt is closed before a new one is made, so a
			// reconnect always starts on a fresh connection.
			if (ControlSocket != null)
			{
				ControlSocket.Close();
				ControlSocket = null;
			}
			// The factory takes the authentication and keep-alive flags, and Connect blocks until
			// the camera accepts the connection or throws.
			ControlSocket = SocketFactory.CreateClient(EnableAuthentication, EnableKeepAlive);
			ControlSocket.Connect(Host, Port);
			return true;
		}
		catch (Exception ex)
		{
			// On any failure the half-made socket is dropped, so after this method the field is
			// either a connected client or null.
			if (ControlSocket != null)
			{
				ControlSocket.Close();
				ControlSocket = null;
			}
			Logger.Log($"Неудачное установление соединения с камерой.\n{ex}");
			return false;
		}
	}

	protected override bool SendRequest(string request, RtspCommandType commandType)
	{
		try
		{
			// TcpClient.GetStream throws when the client is not connected, and the catch below
			// turns that into false.
			if (ControlSocket != null && ControlSocket.GetStream() != null)
			{
				return RtspSession5.SendCommand(ControlSocket.GetStream(), request, commandType);
			}
			return false;
		}
		catch (Exception ex)
		{
			Logger.LogError2(ex, "Ошибка при посылке данных камере по протоколу RTSP при установлении соединения.");
			return false;
		}
	}

	protected override string ReceiveResponse(int timeout, RtspCommandType commandType)
	{
		try
		{
			if (ControlSocket != null && ControlSocket.GetStream() != null)
			{
				// The shared reader is given the header terminator and timeout for this command. A
				// null result means no reply was read.
				return RtspSession5.ReadResponse(ControlSocket.GetStream(), HeaderTerminator, timeout, commandType);
			}
			return null;
		}
		catch (Exception ex)
		{
			Logger.LogError2(ex, "Ошибка при чтении данных с камеры по протоколу RTSP при установлении соединения.");
			return null;
		}
	}

	protected override string BuildOptionsRequest()
	{
		string result = "";
		// Every builder writes sessionState.CSeq++ into its request, so the request carries the
		// current number and the next one built gets the next. For example, with CSeq at 1,
		// OPTIONS goes out with 1 and a DESCRIBE built next gets 2. A request that is built but
		// never sent still uses up a number.
		if (AuthScheme == AuthenticationType.None)
		{
			result = $"OPTIONS * RTSP/1.0\r\nCSeq: {sessionState.CSeq++}\r\nUser-Agent: {ClientInfo.UserAgent}\r\nSession: {sessionState.SessionId}\r\n\r\n";
		}
		else
		{
			string text = "";
			switch (AuthScheme)
			{
			case AuthenticationType.Basic:
				// The Basic credential is Base64 of "user:password", so user "a" with password "b"
				// encodes the text "a:b".
				text = "Basic " + Base64Encoder.Encode($"{UserName}:{Password}");
				break;
			case AuthenticationType.DigestWithoutQop:
				// The digest credential is computed from the stored challenge's realm and nonce,
				// the method name of this request and the challenge's Method value.
				text = "Digest " + BasicAuthEncoder.EncodeDigest(UserName, Password, sessionState.DigestChallenge.Realm, sessionState.DigestChallenge.Nonce, "OPTIONS", sessionState.DigestChallenge.Method, "");
				break;
			case AuthenticationType.DigestWithQop:
				// With the qop scheme the credential stays empty, so the Authorization header goes
				// out with no value.
				text = "";
				break;
			}
			result = $"OPTIONS * RTSP/1.0\r\nCSeq: {sessionState.CSeq++}\r\nUser-Agent: {ClientInfo.UserAgent}\r\nSession: {sessionState.SessionId}\r\nAuthorization: {text}\r\n\r\n";
		}
		return result;
	}

	protected override bool CheckOptionsResponse(string response)
	{
		// The status code is the space-delimited field after "RTSP/1.0": "RTSP/1.0 200 OK" yields
		// "200". Convert.ToInt32 throws on non-numeric text, and nothing here catches that.
		string a = HeaderParser.GetFieldValue(response, "RTSP/1.0", new char[1] { ' ' }, new char[1] { ' ' });
		if (a == string.Empty || Convert.ToInt32(a) != 200)
		{
			return false;
		}
		return true;
	}

	protected override string BuildDescribeRequest()
	{
		string result = "";
		if (AuthScheme == AuthenticationType.None)
		{
			// DESCRIBE asks for an SDP description and, unlike OPTIONS, sends no Session header.
			result = $"DESCRIBE rtsp://{Host}{Path} RTSP/1.0\r\nCSeq: {sessionState.CSeq++}\r\nUser-Agent: {ClientInfo.UserAgent}\r\nAccept: application/sdp\r\n\r\n";
		}
		else
		{
			string text = "";
			switch (AuthScheme)
			{
			case AuthenticationType.Basic:
				text = "Basic " + BasicAuthEncoder.EncodeBasic(UserName, Password);
				break;
			case AuthenticationType.DigestWithoutQop:
				text = "Digest " + BasicAuthEncoder.EncodeDigest(UserName, Password, sessionState.DigestChallenge.Realm, sessionState.DigestChallenge.Nonce, "DESCRIBE", sessionState.DigestChallenge.Method, "");
				break;
			case AuthenticationType.DigestWithQop:
				text = "";
				break;
			}
			// Only DESCRIBE keeps its credential in sessionState. The other builders compute
			// theirs on each call.
			sessionState.Authorization = text;
			result = $"DESCRIBE rtsp://{Host}{Path} RTSP/1.0\r\nCSeq: {sessionState.CSeq++}\r\nUser-Agent: {ClientInfo.UserAgent}\r\nAuthorization: {sessionState.Authorization}\r\nAccept: application/sdp\r\n\r\n";
		}
		return result;
	}

	protected override bool CheckDescribeResponse(string response)
	{
		string text = HeaderParser.GetFieldValue(response, "RTSP/1.0", new char[1] { ' ' }, new char[1] { ' ' });
		// On a 401 the scheme is chosen by a substring search of the whole reply. Basic is tested
		// first, so if the camera offers both, Basic wins. The method returns false even after
		// picking a scheme, and a DESCRIBE built afterwards carries credentials.
		if (text != "" && Convert.ToInt32(text) == 401)
		{
			if (response.Contains("Basic"))
			{
				AuthScheme = AuthenticationType.Basic;
			}
			else if (response.Contains("Digest") && !response.Contains("qop"))
			{
				AuthScheme = AuthenticationType.DigestWithoutQop;
				sessionState.DigestChallenge = new DigestAuthChallenge2(response, "rtsp://" + Host + Path);
			}
			else if (response.Contains("Digest") && response.Contains("qop"))
			{
				AuthScheme = AuthenticationType.DigestWithQop;
				// For the qop scheme the scheme is recorded and then an exception is thrown, so
				// the caller gets an exception rather than false.
				throw new Exception("На камере используется Digest-аутентификация с полем qop.");
			}
			return false;
		}
		// Any status other than 401 or 200, or a missing status, fails the check.
		if (text == string.Empty || Convert.ToInt32(text) != 200)
		{
			return false;
		}
		return true;
	}

	protected override string BuildSetupVideoRequest()
	{
		string result = "";
		string baseUrl = sessionState.BaseUrl;
		if (AuthScheme == AuthenticationType.None)
		{
			// interleaved=0-1 asks for video RTP and RTCP on channels 0 and 1 of this connection.
			// This video SETUP sends no Session header, while the audio and metadata SETUPs do.
			result = $"SETUP {((sessionState.VideoControlUrl == "") ? (baseUrl + ((baseUrl.Substring(baseUrl.Length - 1) == "/") ? sessionState.VideoControl : ("/" + sessionState.VideoControl))) : sessionState.VideoControlUrl)} RTSP/1.0\r\nCSeq: {sessionState.CSeq++}\r\nUser-Agent: {ClientInfo.UserAgent}\r\nTransport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n\r\n";
		}
		else
		{
			string text = "";
			switch (AuthScheme)
			{
			case AuthenticationType.Basic:
				text = "Basic " + BasicAuthEncoder.EncodeBasic(UserName, Password);
				break;
			case AuthenticationType.DigestWithoutQop:
				text = "Digest " + BasicAuthEncoder.EncodeDigest(UserName, Password, sessionState.DigestChallenge.Realm, sessionState.DigestChallenge.Nonce, "SETUP", sessionState.DigestChallenge.Method, "");
				break;
			case AuthenticationType.DigestWithQop:
				text = "";
				break;
			}
			result = $"SETUP {((sessionState.VideoControlUrl == "") ? (baseUrl + ((baseUrl.Substring(baseUrl.Length - 1) == "/") ? sessionState.VideoControl : ("/" + sessionState.VideoControl))) : sessionState.VideoControlUrl)} RTSP/1.0\r\nCSeq: {sessionState.CSeq++}\r\nUser-Agent: {ClientInfo.UserAgent}\r\nAuthorization: {text}\r\nTransport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n\r\n";
		}
		return result;
	}

	protected override bool CheckSetupVideoResponse(string response)
	{
		string a = HeaderParser.GetFieldValue(response, "RTSP/1.0", new char[1] { ' ' }, new char[1] { ' ' });
		if (a == string.Empty || Convert.ToInt32(a) != 200)
		{
			return false;
		}
		return true;
	}

	protected override string BuildSetupAudioRequest()
	{
		string result = "";
		string text2 = sessionState.BaseUrl;
		if (AuthScheme == AuthenticationType.None)
		{
			// Audio uses the same URL joining as video, with AudioControlUrl and AudioControl, on
			// interleaved channels 2 and 3.
			result = $"SETUP {((sessionState.AudioControlUrl == "") ? (text2 + ((text2.Substring(text2.Length - 1) == "/") ? sessionState.AudioControl : ("/" + sessionState.AudioControl))) : sessionState.AudioControlUrl)} RTSP/1.0\r\nCSeq: {sessionState.CSeq++}\r\nSession: {sessionState.SessionId}\r\nUser-Agent: {ClientInfo.UserAgent}\r\nTransport: RTP/AVP/TCP;unicast;interleaved=2-3\r\n\r\n";
		}
		else
		{
			string text3 = "";
			switch (AuthScheme)
			{
			case AuthenticationType.Basic:
				text3 = "Basic " + BasicAuthEncoder.EncodeBasic(UserName, Password);
				break;
			case AuthenticationType.DigestWithoutQop:
				text3 = "Digest " + BasicAuthEncoder.EncodeDigest(UserName, Password, sessionState.DigestChallenge.Realm, sessionState.DigestChallenge.Nonce, "SETUP", sessionState.DigestChallenge.Method, "");
				break;
			case AuthenticationType.DigestWithQop:
				text3 = "";
				break;
			}
			result = $"SETUP {((sessionState.AudioControlUrl == "") ? (text2 + ((text2.Substring(text2.Length - 1) == "/") ? sessionState.AudioControl : ("/" + sessionState.AudioControl))) : sessionState.AudioControlUrl)} RTSP/1.0\r\nCSeq: {sessionState.CSeq++}\r\nSession: {sessionState.SessionId}\r\nUser-Agent: {ClientInfo.UserAgent}\r\nAuthorization: {text3}\r\nTransport: RTP/AVP/TCP;unicast;interleaved=2-3\r\n\r\n";
		}
		return result;
	}

	protected override bool CheckSetupAudioResponse(string response)
	{
		string a = HeaderParser.GetFieldValue(response, "RTSP/1.0", new char[1] { ' ' }, new char[1] { ' ' });
		if (a == string.Empty || Convert.ToInt32(a) != 200)
		{
			return false;
		}
		return true;
	}

	protected override string BuildSetupMetadataRequest()
	{
		string result = "";
		string baseUrl = sessionState.BaseUrl;
		if (AuthScheme == AuthenticationType.None)
		{
			// Metadata uses the same URL joining, with MetadataControlUrl and MetadataControl, on
			// interleaved channels 4 and 5.
			result = $"SETUP {((sessionState.MetadataControlUrl == "") ? (baseUrl + ((baseUrl.Substring(baseUrl.Length - 1) == "/") ? sessionState.MetadataControl : ("/" + sessionState.MetadataControl))) : sessionState.MetadataControlUrl)} RTSP/1.0\r\nCSeq: {sessionState.CSeq++}\r\nSession: {sessionState.SessionId}\r\nUser-Agent: {ClientInfo.UserAgent}\r\nTransport: RTP/AVP/TCP;unicast;interleaved=4-5\r\n\r\n";
		}
		else
		{
			string text = "";
			switch (AuthScheme)
			{
			case AuthenticationType.Basic:
				text = "Basic " + BasicAuthEncoder.EncodeBasic(UserName, Password);
				break;
			case AuthenticationType.DigestWithoutQop:
				text = "Digest " + BasicAuthEncoder.EncodeDigest(UserName, Password, sessionState.DigestChallenge.Realm, sessionState.DigestChallenge.Nonce, "SETUP", sessionState.DigestChallenge.Method, "");
				break;
			case AuthenticationType.DigestWithQop:
				text = "";
				break;
			}
			result = $"SETUP {((sessionState.MetadataControlUrl == "") ? (baseUrl + ((baseUrl.Substring(baseUrl.Length - 1) == "/") ? sessionState.MetadataControl : ("/" + sessionState.MetadataControl))) : sessionState.MetadataControlUrl)} RTSP/1.0\r\nCSeq: {sessionState.CSeq++}\r\nTransport: RTP/AVP/TCP;unicast;interleaved=4-5\r\nSession: {sessionState.SessionId}\r\nAuthorization: {text}\r\nUser-Agent: {ClientInfo.UserAgent}\r\n\r\n";
		}
		return result;
	}

	protected override bool CheckSetupMetadataResponse(string response)
	{
		string a = HeaderParser.GetFieldValue(response, "RTSP/1.0", new char[1] { ' ' }, new char[1] { ' ' });
		if (a == string.Empty || Convert.ToInt32(a) != 200)
		{
			return false;
		}
		return true;
	}

	protected override string BuildPlayRequest()
	{
		string result = "";
		if (AuthScheme == AuthenticationType.None)
		{
			// PLAY targets BaseUrl itself, and this unauthenticated form asks for playback from
			// the start with Range npt=0.000-. The authenticated form below sends no Range header.
			result = $"PLAY {sessionState.BaseUrl} RTSP/1.0\r\nCSeq: {sessionState.CSeq++}\r\nUser-Agent: {ClientInfo.UserAgent}\r\nSession: {sessionState.SessionId}\r\nRange: npt=0.000-\r\n\r\n";
		}
		else
		{
			string text = "";
			switch (AuthScheme)
			{
			case AuthenticationType.Basic:
				text = "Basic " + BasicAuthEncoder.EncodeBasic(UserName, Password);
				break;
			case AuthenticationType.DigestWithoutQop:
				text = "Digest " + BasicAuthEncoder.EncodeDigest(UserName, Password, sessionState.DigestChallenge.Realm, sessionState.DigestChallenge.Nonce, "PLAY", sessionState.DigestChallenge.Method, "");
				break;
			case AuthenticationType.DigestWithQop:
				text = "";
				break;
			}
			result = $"PLAY {sessionState.BaseUrl} RTSP/1.0\r\nCSeq: {sessionState.CSeq++}\r\nUser-Agent: {ClientInfo.UserAgent}\r\nAuthorization: {text}\r\nSession: {sessionState.SessionId}\r\n\r\n";
		}
		return result;
	}

	protected override bool CheckPlayResponse(string response)
	{
		string a = HeaderParser.GetFieldValue(response, "RTSP/1.0", new char[1] { ' ' }, new char[1] { ' ' });
		if (a == string.Empty || Convert.ToInt32(a) != 200)
		{
			return false;
		}
		return true;
	}

	protected override string BuildTeardownRequest()
	{
		string result = "";
		if (AuthScheme == AuthenticationType.None)
		{
			// TEARDOWN targets BaseUrl with the current SessionId, like PLAY.
			result = $"TEARDOWN {sessionState.BaseUrl} RTSP/1.0\r\nCSeq: {sessionState.CSeq++}\r\nUser-Agent: {ClientInfo.UserAgent}\r\nSession: {sessionState.SessionId}\r\n\r\n";
		}
		else
		{
			string text = "";
			switch (AuthScheme)
			{
			case AuthenticationType.Basic:
				text = "Basic " + BasicAuthEncoder.EncodeBasic(UserName, Password);
				break;
			case AuthenticationType.DigestWithoutQop:
				text = "Digest " + BasicAuthEncoder.EncodeDigest(UserName, Password, sessionState.DigestChallenge.Realm, sessionState.DigestChallenge.Nonce, "TEARDOWN", sessionState.DigestChallenge.Method, "");
				break;
			case AuthenticationType.DigestWithQop:
				text = "";
				break;
			}
			result = $"TEARDOWN {sessionState.BaseUrl} RTSP/1.0\r\nCSeq: {sessionState.CSeq++}\r\nUser-Agent: {ClientInfo.UserAgent}\r\nAuthorization: {text}\r\nSession: {sessionState.SessionId}\r\n\r\n";
		}
		return result;
	}

	protected override bool CheckTeardownResponse(string response)
	{
		// Like the other checks, only a 200 counts as success. An empty or non-200 status returns
		// false, and a non-numeric one throws.
		string a = HeaderParser.GetFieldValue(response, "RTSP/1.0", new char[1] { ' ' }, new char[1] { ' ' });
		if (a == string.Empty || Convert.ToInt32(a) != 200)
		{
			return false;
		}
		return true;
	}
}
