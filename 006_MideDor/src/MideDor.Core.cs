using System;
using System.Net.Sockets;
using MideDor.DevCon.Sanyo.Basic.RTP.Core;

/// <summary>
/// Shared state comes from the base class: Session2 holds CSeq, SessionId, track URLs and the
/// Digest challenge, and Authentication selects the header each builder adds.
/// </summary>
public abstract class RtspTunnelClient6 : RtspClientBase16
{

	#region Data members

	/// <summary>
	/// The connection that carries the tunnel's GET request; ReceiveResponse reads every camera
	/// reply from it, including RTSP replies.
	/// </summary>
	protected TcpClient _GetSocket;
	/// <summary>
	/// The connection that carries the tunnel's POST request; SendCommand writes every request
	/// other than Init1 to it.
	/// </summary>
	protected TcpClient postSocket;
	/// <summary>
	/// Used both to build the request line ("HTTP/1." plus "1" gives "HTTP/1.1") and as the marker
	/// before the status code in the GET reply.
	/// </summary>
	protected string httpVersionPrefix = "HTTP/1.";


	#endregion

	#region Constructros

	/// <summary>
	/// Passes every argument to the base class unchanged; the sockets stay null until
	/// OpenConnection runs.
	/// </summary>
	public RtspTunnelClient6(	String name,
								String id,
								RtspStreamType streamType,
								String key,
								int id_device,
								String idioma,
								bool LogRtspCommands,
								bool LogRtpPackets)
		: base( name,
				id,
				streamType,
				key,
				id_device,
				idioma,
				LogRtspCommands,
				LogRtpPackets)
	{
	}

	#endregion

	#region Methods


	#region "RtspStop"
	/// <summary>
	/// Runs the base disconnect first, then closes both tunnel sockets and sets each to null, so a
	/// later OpenConnection starts from fresh sockets.
	/// </summary>
	public override bool Disconnect()
	{
		bool retValue = base.Disconnect();

		try
		{
			if (_GetSocket != null)
			{
				// Both timeouts are set to 1 ms before Close, to keep any pending send or receive
				// from holding up the shutdown.
				_GetSocket.SendTimeout = 1;
				_GetSocket.ReceiveTimeout = 1;
				_GetSocket.Close();
				_GetSocket = null;
			}
		}
		catch (Exception ex)
		{
			Logger.LogError2(ex, "");
			retValue = false;
		}

		// The POST socket has its own try block, so a failure while closing the GET socket still
		// lets this one close; any caught exception makes the result false.
		try
		{
			if (postSocket != null)
			{
				postSocket.SendTimeout = 1;
				postSocket.ReceiveTimeout = 1;
				postSocket.Close();
				postSocket = null;
			}
		}
		catch (Exception ex)
		{
			Logger.LogError2(ex, "");
			retValue = false;
		}

		// True only if the base disconnect succeeded and neither close threw.
		return retValue;
	}
	#endregion

	#region "Init"

	/// <summary>
	/// Устанавливает соединение с тунелируемым через HTTP RTSP-сервером каждым потоком.
	/// </summary>
	/// <returns>В случае удачного установления соединения - true, иначе - false.</returns>
	protected override bool OpenConnection()
	{
		try
		{
			// The camera pairs the GET and POST connections by this shared x-sessioncookie, so
			// both requests must carry the same value. A new Guid gives each tunnel its own cookie.
			String cookie = Guid.NewGuid().ToString("N");

			//Инициализация соединения "get" камерой.
			_GetSocket = SocketFactory.CreateClient(UseTcp, AutoReconnect);
			// The Authorization line is added unless both UserName and Password are empty; when it
			// is left out, String.Format ignores the unused seventh argument.
			String getRequest = 
				String.Format("GET {0} {1}1\r\nx-sessioncookie: {2}\r\nUser-Agent: {3}\r\nHost: {4}:{5}\r\nConnection: Keep-Alive\r\nAccept: application/x-rtsp-tunnelled\r\nPragma: no-cache\r\nCache-Control: no-cache\r\n" +
							(String.IsNullOrEmpty(UserName) && String.IsNullOrEmpty(Password) ? "" : "Authorization: Basic {6}\r\n") +
							"\r\n", ResourcePath, httpVersionPrefix, cookie, ClientInfo.UserAgent, Host, Port, Base64Converter.Utf8ToBase64(String.Format("{0}:{1}", UserName, Password)));

			//Инициализация соединения "post" камерой.
			postSocket = SocketFactory.CreateClient(UseTcp, AutoReconnect);
			// This POST carries only headers here; the fixed Content-Length lets the connection
			// stay open while later Base64 RTSP requests are written to it as body data.
			String postRequest = 
				String.Format("POST {0} {1}1\r\nContent-Type: application/x-rtsp-tunnelled\r\nx-sessioncookie: {2}\r\nContent-Length: {3}\r\nUser-Agent: {4}\r\nHost: {5}\r\nConnection: Keep-Alive\r\nPragma: no-cache\r\nCache-Control: no-cache\r\n" +
							(String.IsNullOrEmpty(UserName) && String.IsNullOrEmpty(Password) ? "" : "Authorization: Basic {6}\r\n") +
							"\r\n", ResourcePath, httpVersionPrefix, cookie, "32767 ", ClientInfo.UserAgent, Host, Base64Converter.Utf8ToBase64(String.Format("{0}:{1}", UserName, Password)));


			// The GET must be connected, sent and answered before the POST socket is connected;
			// the POST is only opened after a 200 reply.
			_GetSocket.Connect(Host, Port);

			if (!SendCommand(getRequest, RtspCommandType.Init1))
			{
				Logger.Log("Неудача при посылке GET-запроса камере.");
				return false;
			}

			// ResponseTimeout is passed as the first argument of ReceiveResponse, which reads from
			// the GET socket.
			String responseGet = ReceiveResponse(ResponseTimeout, RtspCommandType.Init1);
			if (responseGet == null)
			{
				Logger.Log("Ошибка при чтении ответа на GET-запрос.");
				return false;
			}

			// The status code is taken as the space-delimited field after the version prefix, e.g.
			// "200" from "HTTP/1.0 200 OK".
			String getRetCode = Strings.GetFieldValue(responseGet, httpVersionPrefix, new char[] { ' ' }, new char[] { ' ' });
			// An empty field or any code other than 200 aborts the setup; a non-numeric field
			// makes Convert.ToInt32 throw, and the catch below turns that into false.
			if (getRetCode == string.Empty || Convert.ToInt32(getRetCode) != 200)
			{
				return false;
			}


			postSocket.Connect(Host, Port);

			if (!SendCommand(postRequest, RtspCommandType.Init2))
			{
				Logger.Log("Неудача при посылке POST-запроса камере.");
				return false;
			}
			// No reply is read after the POST; RTSP replies that follow arrive on the GET socket.
			return true;
		}
		catch (Exception ex)
		{
			// Any exception during setup, including a refused connection, is logged and reported
			// as false.
			Logger.LogError2(ex, "");
			return false;
		}
	}
	#endregion

	#region "SendCommand (неуниверсальный - overrided)"
	/// <summary>
	/// Only Init1 goes to the GET socket; Init2 and every RTSP command go to the POST socket. A
	/// missing socket gives false, and a GetStream failure on an unconnected socket is caught and
	/// also gives false.
	/// </summary>
	protected override bool SendCommand(String request, RtspCommandType request_type)
	{
		try
		{
			if (request_type == RtspCommandType.Init1)
			{
				if (_GetSocket != null && _GetSocket.GetStream()!=null)
				{
					return RtspClientBase16.SendRequestStatic(_GetSocket.GetStream(), request, request_type);
				}
			}
			else
			{
				if (postSocket != null && postSocket.GetStream()!=null)
				{
					return RtspClientBase16.SendRequestStatic(postSocket.GetStream(), request, request_type);
				}
			}
			return false;
		}
		catch (Exception ex)
		{
			Logger.LogError2(ex, "Ошибка при посылки данных камере при установлении соединения.");
			return false;
		}
	}
	#endregion

	#region "ReceiveResponse (неуниверсальный - overrided)"
	/// <summary>
	/// The command type does not change the source: replies are always read from the GET socket.
	/// Null means no socket or a read error.
	/// </summary>
	protected override String ReceiveResponse(int bytesRead, RtspCommandType cmdType)
	{
		try
		{
			if(_GetSocket!=null && _GetSocket.GetStream() != null)
			{
				// HeaderTerminator from the base class marks where a reply's headers end.
				return RtspClientBase16.ReadRTSPResultStatic(_GetSocket.GetStream(), HeaderTerminator, bytesRead, cmdType);
			}
			return null;
		}
		catch (Exception ex)
		{
			Logger.LogError2(ex, "Ошибка при чтении данных с камеры по протоколу RTSP при установлении соединения.");
			return null;
		}
	}
	#endregion

	#region "BuildOptionsRequest (реализация abstract-метода)"
	/// <summary>
	/// OPTIONS uses "*" as its target and includes the Session header. DigestWithQop and None add
	/// no Authorization line.
	/// </summary>
	protected override String BuildOptionsRequest()
	{
		String auth_str = "";
		if (Authentication == AuthenticationType.Basic)
		{
			auth_str = "Authorization: Basic " + Base64Converter.Utf8ToBase64(String.Format("{0}:{1}", UserName, Password)) + "\r\n";
		}
		else if (Authentication == AuthenticationType.DigestWithoutQop)
		{
			// The Digest response is computed over the URI stored with the challenge in
			// ProcessDescribeResponse.
			auth_str = "Authorization: Digest " + BasicAuthEncoder.EncodeDigest(UserName, Password, Session2.DigestChallenge.Realm, Session2.DigestChallenge.Nonce, "OPTIONS", Session2.DigestChallenge.Uri, "") + "\r\n";
		}
		// CSeq is post-incremented, so this request carries the current value and the next request
		// gets the value plus one; every builder here does the same.
		String _options = String.Format("OPTIONS * RTSP/1.0\r\nCSeq: {0}\r\nUser-Agent: {1}\r\nSession: {2}\r\n{3}\r\n",
			Session2.CSeq++, ClientInfo.UserAgent, Session2.SessionId, auth_str);
		// The whole RTSP message is Base64-encoded because it is written into the POST body of the
		// tunnel.
		return Base64Converter.Utf8ToBase64(_options);
	}
	#endregion


	#region "IsOptionsResponse (реализация protected-метода)"
	/// <summary>
	/// True only for status 200 after "RTSP/1.0"; unlike OpenConnection, this method has no catch,
	/// so a non-numeric code's exception reaches the caller.
	/// </summary>
	protected override bool IsOptionsResponse(String response)
	{
		String retCode = Strings.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
		if (retCode == string.Empty || Convert.ToInt32(retCode) != 200)
		{
			return false;
		}
		return true;
	}
	#endregion

	#region "BuildDescribeRequest (реализация abstract-метода)"
	protected override string BuildDescribeRequest()
	{
		String describe = "";
		if (Authentication == AuthenticationType.None)
		{
			describe = String.Format("DESCRIBE rtsp://{0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nAccept: application/sdp\r\n\r\n", Host, ResourcePath, Session2.CSeq++, ClientInfo.UserAgent);
		}
		else
		{
			String auth_str = "";
			if (Authentication == AuthenticationType.Basic)
			{
				auth_str = "Basic " + BasicAuthEncoder.EncodeBasic(UserName, Password);
			}
			else if (Authentication == AuthenticationType.DigestWithoutQop)
			{
				auth_str = "Digest " + BasicAuthEncoder.EncodeDigest(UserName, Password, Session2.DigestChallenge.Realm, Session2.DigestChallenge.Nonce, "DESCRIBE", Session2.DigestChallenge.Uri, "");
			}
			else if (Authentication == AuthenticationType.DigestWithQop)
			{
				//not implemented
				auth_str = "";
			}
			// For DigestWithQop the Authorization header is still written, with an empty value.
			describe = String.Format("DESCRIBE rtsp://{0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nAuthorization: {4}\r\nAccept: application/sdp\r\n\r\n", Host, ResourcePath, Session2.CSeq++, ClientInfo.UserAgent, auth_str);
		}
		return Base64Converter.Utf8ToBase64(describe);
	}
	#endregion

	#region "ProcessDescribeResponse (реализация protected-метода)"
	/// <summary>
	/// Reads the status code and returns true only for 200. A 401 reply also updates
	/// Authentication, so the next BuildDescribeRequest adds the matching header.
	/// </summary>
	protected override bool ProcessDescribeResponse(String response)
	{
		String retCode = Strings.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
		if (retCode != "" && Convert.ToInt32(retCode) == 401)
		{
			// These are substring checks on the whole reply, so Basic wins when a reply mentions
			// both schemes, and a plain Digest challenge is told apart only by the absence of
			// "qop".
			if (response.Contains("Basic"))
			{
				Authentication = AuthenticationType.Basic;
			}
			else if (response.Contains("Digest") && !response.Contains("qop"))
			{
				Authentication = AuthenticationType.DigestWithoutQop;
				// The challenge's URI is built from Host and ResourcePath here. Later Digest
				// requests reuse this URI, except SETUP, which names its track URL.
				Session2.DigestChallenge = new DigestChallenge4(response, "rtsp://" + Host + ResourcePath);
			}
			else if (response.Contains("Digest") && response.Contains("qop"))
			{
				Authentication = AuthenticationType.DigestWithQop;
			}
			// A 401 always returns false, even after the authentication mode has been updated.
			return false;
		}
		else if (retCode == string.Empty || Convert.ToInt32(retCode) != 200)
		{
			return false;
		}
		return true;
	}
	#endregion

	#region "BuildSetupRequest (реализация abstract-метода)"
	/// <summary>
	/// The first SETUP sends no Session header; the SessionId used by the later SETUP, PLAY and
	/// TEARDOWN requests is expected to come from its reply.
	/// </summary>
	protected override string BuildSetupRequest()
	{
		//Выбор и формирование запроса
		String setup = "";
		String URLifNull = Session2.MainUrl;
		String urlSETUP = Session2.FirstTrackControlUrl == "" ? URLifNull + (URLifNull.Substring(URLifNull.Length - 1) == "/" ? Session2.FirstTrackId : "/" + Session2.FirstTrackId) : Session2.FirstTrackControlUrl;

		if (Authentication == AuthenticationType.None)
		{
			// The Transport line asks for RTP over the same TCP connection, in unicast mode.
			setup = String.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n",
				urlSETUP,
				Session2.CSeq++, ClientInfo.UserAgent);
		}
		else
		{
			String auth_str = "";
			if (Authentication == AuthenticationType.Basic)
			{
				auth_str = "Basic " + BasicAuthEncoder.EncodeBasic(UserName, Password);
			}
			else if (Authentication == AuthenticationType.DigestWithoutQop)
			{
				// Unlike the other Digest requests, SETUP signs the track URL it targets.
				auth_str = "Digest " + BasicAuthEncoder.EncodeDigest(UserName, Password, Session2.DigestChallenge.Realm, Session2.DigestChallenge.Nonce, "SETUP", urlSETUP, "");
			}
			else if (Authentication == AuthenticationType.DigestWithQop)
			{
				//not implemented
				auth_str = "";
			}
			setup = String.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nAuthorization: {3}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n",
				urlSETUP,
				Session2.CSeq++, ClientInfo.UserAgent, auth_str);
		}
		return Base64Converter.Utf8ToBase64(setup);
	}
	#endregion

	#region "IsSetupResponse (реализация protected-метода)"
	protected override bool IsSetupResponse(String response)
	{
		String retCode = Strings.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
		if (retCode == string.Empty || Convert.ToInt32(retCode) != 200)
		{
			return false;
		}
		return true;
	}
	#endregion

	#region "BuildSecondSetupRequest (реализация abstract-метода)"
	/// <summary>
	/// Builds the SETUP for the second track with the same URL rule as the first, and adds the
	/// Session header from the earlier SETUP.
	/// </summary>
	protected override string BuildSecondSetupRequest()
	{
		//Выбор и формирование url для данного трека
		String URLifNull = Session2.MainUrl;
		String urlSETUP = Session2.SecondTrackControlUrl == "" ? URLifNull + (URLifNull.Substring(URLifNull.Length - 1) == "/" ? Session2.SecondTrackId : "/" + Session2.SecondTrackId) : Session2.SecondTrackControlUrl;

		//Выбор и формирование запроса
		string setup = "";
		if (Authentication == AuthenticationType.None)
		{
			// Same request as the authenticated branch below, but without an Authorization line.
			setup = String.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nSession: {2}\r\nUser-Agent: {3}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n",
				urlSETUP, Session2.CSeq++, Session2.SessionId, ClientInfo.UserAgent);
		}
		else
		{
			String auth_str = "";
			if (Authentication == AuthenticationType.Basic)
			{
				auth_str = "Basic " + BasicAuthEncoder.EncodeBasic(UserName, Password);
			}
			else if (Authentication == AuthenticationType.DigestWithoutQop)
			{
				auth_str = "Digest " + BasicAuthEncoder.EncodeDigest(UserName, Password, Session2.DigestChallenge.Realm, Session2.DigestChallenge.Nonce, "SETUP", urlSETUP, "");
			}
			else if (Authentication == AuthenticationType.DigestWithQop)
			{
				//not implemented
				auth_str = "";
			}
			setup = String.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nSession: {2}\r\nUser-Agent: {3}\r\nAuthorization: {4}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n",
				urlSETUP, Session2.CSeq++, Session2.SessionId, ClientInfo.UserAgent, auth_str);
		}
		return Base64Converter.Utf8ToBase64(setup);
	}
	#endregion

	#region "IsSecondSetupResponse (реализация protected-метода)"
	protected override bool IsSecondSetupResponse(String response)
	{
		String retCode = Strings.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
		if (retCode == string.Empty || Convert.ToInt32(retCode) != 200)
		{
			return false;
		}
		return true;
	}
	#endregion

	#region "BuildThirdSetupRequest (реализация abstract-метода)"
	/// <summary>
	/// Builds the SETUP for the third track with the same URL rule and Session header as the
	/// second.
	/// </summary>
	protected override string BuildThirdSetupRequest()
	{
		//Выбор и формирование url для данного трека
		String URLifNull = Session2.MainUrl;
		String urlSETUP = Session2.ThirdTrackControlUrl == "" ? URLifNull + (URLifNull.Substring(URLifNull.Length - 1) == "/" ? Session2.ThirdTrackId : "/" + Session2.ThirdTrackId) : Session2.ThirdTrackControlUrl;

		//Выбор и формирование запроса
		string setup = "";
		if (Authentication == AuthenticationType.None)
		{
			setup = String.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nSession: {2}\r\nUser-Agent: {3}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n",
				urlSETUP, Session2.CSeq++, Session2.SessionId, ClientInfo.UserAgent);
		}
		else
		{
			String auth_str = "";
			if (Authentication == AuthenticationType.Basic)
			{
				auth_str = "Basic " + BasicAuthEncoder.EncodeBasic(UserName, Password);
			}
			else if (Authentication == AuthenticationType.DigestWithoutQop)
			{
				auth_str = "Digest " + BasicAuthEncoder.EncodeDigest(UserName, Password, Session2.DigestChallenge.Realm, Session2.DigestChallenge.Nonce, "SETUP", urlSETUP, "");
			}
			else if (Authentication == AuthenticationType.DigestWithQop)
			{
				//not implemented
				auth_str = "";
			}
			setup = String.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nSession: {2}\r\nUser-Agent: {3}\r\nAuthorization: {4}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n",
				urlSETUP, Session2.CSeq++, Session2.SessionId, ClientInfo.UserAgent, auth_str);
		}
		return Base64Converter.Utf8ToBase64(setup);
	}
	#endregion

	#region "IsThirdSetupResponse (реализация protected-метода)"
	/// <summary>
	/// Each of these Is*Response checks treats only status 200 as success; an empty code gives
	/// false.
	/// </summary>
	protected override bool IsThirdSetupResponse(String response)
	{
		String retCode = Strings.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
		if (retCode == string.Empty || Convert.ToInt32(retCode) != 200)
		{
			return false;
		}
		return true;
	}
	#endregion

	#region "BuildPlayRequest (реализация abstract-метода)"
	/// <summary>
	/// PLAY targets MainUrl, not a track URL, and the Range header asks for playback from time zero
	/// with no end.
	/// </summary>
	protected override String BuildPlayRequest()
	{
		String play = "";
		if (Authentication == AuthenticationType.None)
		{
			play = String.Format("PLAY {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nRange: npt=0.000-\r\nSession: {3}\r\n\r\n",
				Session2.MainUrl, Session2.CSeq++, ClientInfo.UserAgent, Session2.SessionId);
		}
		else
		{
			String auth_str = "";
			if (Authentication == AuthenticationType.Basic)
			{
				auth_str = "Basic " + BasicAuthEncoder.EncodeBasic(UserName, Password);
			}
			else if (Authentication == AuthenticationType.DigestWithoutQop)
			{
				auth_str = "Digest " + BasicAuthEncoder.EncodeDigest(UserName, Password, Session2.DigestChallenge.Realm, Session2.DigestChallenge.Nonce, "PLAY", Session2.DigestChallenge.Uri, "");
			}
			else if (Authentication == AuthenticationType.DigestWithQop)
			{
				//not implemented
				auth_str = "";
			}
			play = String.Format("PLAY {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nRange: npt=0.000-\r\nAuthorization: {3}\r\nSession: {4}\r\n\r\n",
				Session2.MainUrl, Session2.CSeq++, ClientInfo.UserAgent, auth_str, Session2.SessionId);
		}
		return Base64Converter.Utf8ToBase64(play);
	}
	#endregion

	#region "IsPlayResponse (реализация protected-метода)"
	protected override bool IsPlayResponse(String response)
	{
		String retCode = Strings.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
		if (retCode == string.Empty || Convert.ToInt32(retCode) != 200)
		{
			return false;
		}
		return true;
	}
	#endregion

	#region "BuildTeardownRequest (реализация abstract-метода)"
	/// <summary>
	/// TEARDOWN targets MainUrl with the current SessionId; Digest signs the challenge URI, as PLAY
	/// does.
	/// </summary>
	protected override String BuildTeardownRequest()
	{
		String teardown = "";
		if (Authentication == AuthenticationType.None)
		{
			teardown = String.Format("TEARDOWN {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nSession: {3}\r\n\r\n",
				Session2.MainUrl, Session2.CSeq++, ClientInfo.UserAgent, Session2.SessionId);
		}
		else
		{
			String auth_str = "";
			if (Authentication == AuthenticationType.Basic)
			{
				auth_str = "Basic " + BasicAuthEncoder.EncodeBasic(UserName, Password);
			}
			else if (Authentication == AuthenticationType.DigestWithoutQop)
			{
				auth_str = "Digest " + BasicAuthEncoder.EncodeDigest(UserName, Password, Session2.DigestChallenge.Realm, Session2.DigestChallenge.Nonce, "TEARDOWN", Session2.DigestChallenge.Uri, "");
			}
			else if (Authentication == AuthenticationType.DigestWithQop)
			{
				//not implemented
				auth_str = "";
			}
			teardown = String.Format("TEARDOWN {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nAuthorization: {3}\r\nSession: {4}\r\n\r\n",
				Session2.MainUrl, Session2.CSeq++, ClientInfo.UserAgent, auth_str, Session2.SessionId);
		}
		return Base64Converter.Utf8ToBase64(teardown);
	}
	#endregion

	#region "IsTeardownResponse (реализация protected-метода)"
	/// <summary>
	/// True only for status 200; a non-numeric code throws from Convert.ToInt32 and is not caught
	/// here.
	/// </summary>
	protected override bool IsTeardownResponse(String response)
	{
		String retCode = Strings.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
		if (retCode == string.Empty || Convert.ToInt32(retCode) != 200)
		{
			return false;
		}
		return true;
	}
	#endregion
    #endregion
}
