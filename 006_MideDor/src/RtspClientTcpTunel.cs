/*
 * Implements the RTSP-over-HTTP tunnelling form of the RTSP client by overriding the connection,
 * send, receive, request-building and response-parsing hooks of RtspClientBase. Connect opens two
 * TCP connections that share one x-sessioncookie: a GET connection that receives every server
 * reply, and a POST connection that carries outgoing commands. The GET exchange must return 200
 * before the POST connection is opened. The Build*Request methods share SessionState (CSeq,
 * SessionId, control URIs, digest challenge) and the Authentication mode, and each returns its
 * RTSP text Base64-encoded. ParseDescribeResponse is where a 401 reply switches the Authentication
 * mode that later requests use.
 */
using System;
using System.Net.Sockets;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;

public abstract class RtspClientTcpTunel : RtspClientBase
{
  /// <summary>
  /// GET-side connection. Connect sends the GET request on it, and ReceiveResponse reads every
  /// reply from it, whatever command type is asked for.
  /// </summary>
  protected TcpClient _tcpClientContentType;
  /// <summary>
  /// POST-side connection. SendCommand writes every command type except Init1 to it, and nothing in
  /// this class reads from it.
  /// </summary>
  protected TcpClient PostClient;
  /// <summary>
  /// Holds only the prefix. The GET and POST request lines append "1", so they go out as
  /// "HTTP/1.1", while Connect searches the GET reply for this shorter prefix to find the status
  /// code.
  /// </summary>
  protected string HttpVersion = "HTTP/1.";

  /// <summary>
  /// Adds no state of its own. All arguments go unchanged to RtspClientBase, and both TCP clients
  /// stay null until Connect runs.
  /// </summary>
  public RtspClientTcpTunel(string ipName, string userName, RtspStreamType typePrv, string userPassword, int port, string cameraDNSName, bool doNSSERmetaDataStreamParsing, bool isMSMPEG4) :
    base(ipName, userName, typePrv, userPassword, port, cameraDNSName, doNSSERmetaDataStreamParsing, isMSMPEG4)
  {
  }

  /// <summary>
  /// Stops the base client first, then closes both tunnel connections. Each close has its own try
  /// block, so a failure on one still lets the other close; the result is false if the base stop or
  /// either close failed.
  /// </summary>
  public override bool Stop()
  {
    // The base result is kept as the starting value so that a base failure is not hidden by later
    // successful closes.
    bool returnResult = base.Stop();

    try
    {
      if (_tcpClientContentType != null)
      {
        // Send and receive timeouts of 1 ms are set just before Close; the field is then nulled,
        // so a second Stop skips this block.
        _tcpClientContentType.SendTimeout = 1;
        _tcpClientContentType.ReceiveTimeout = 1;
        _tcpClientContentType.Close();
        _tcpClientContentType = null;
      }
    }
    catch (Exception ex)
    {
      Logger.LogError2(ex, "");
      // An exception while closing is logged and turned into a false result instead of leaving
      // Stop, so the POST-side cleanup below still runs.
      returnResult = false;
    }

    // Same close sequence for the POST connection, independent of whether the GET close succeeded.
    try
    {
      if (PostClient != null)
      {
        PostClient.SendTimeout = 1;
        PostClient.ReceiveTimeout = 1;
        PostClient.Close();
        PostClient = null;
      }
    }
    catch (Exception ex)
    {
      Logger.LogError2(ex, "");
      returnResult = false;
    }

    // True only when base.Stop returned true and neither close threw.
    return returnResult;
  }

  /// <summary>
  /// Sets up the tunnel in a fixed order: build both HTTP requests, connect and send GET, read its
  /// reply and require status 200, then connect and send POST. The reply to the POST is not read
  /// here. Any exception, including a non-numeric status code, is logged and yields false, and a
  /// false return can leave the GET connection open.
  /// </summary>
  protected override bool Connect()
  {
    try
    {
      // One cookie per Connect call, placed in both the GET and POST headers so the two
      // connections carry the same session value. Format "N" gives 32 hex digits with no dashes.
      string sessionCookie = Guid.NewGuid().ToString("N");

      // The client is only created here; Connect(Host, Port) is called later, after both request
      // strings are built.
      _tcpClientContentType = SocketFactory.CreateClient(IsFirstFlag, IsSecondFlag);
      // When UserName and Password are both null or empty, the Authorization line is left out of
      // the format string, and String.Format ignores the unused seventh argument. If either one is
      // set, the header holds Base64 of "user:password", so an empty password gives "user:". This
      // Host header carries ":Port"; the POST one does not.
      String GETrequest = String.Format("GET {0} {1}1\r\n" +
                                    "x-sessioncookie: {2}\r\n" +
                                    "User-Agent: {3}\r\n" +
                                    "Host: {4}:{5}\r\n" +
                                    "Connection: Keep-Alive\r\n" +
                                    "Accept: application/x-rtsp-tunnelled\r\n" +
                                    "Pragma: no-cache\r\n" +
                                    "Cache-Control: no-cache\r\n" +
                                    ((String.IsNullOrEmpty(UserName) && (String.IsNullOrEmpty(Password))) ? "" :
                                    "Authorization: Basic {6}\r\n") +
                                    "\r\n",
                                    StreamPath,                                                // Строка к серверу.
                                    HttpVersion,
                                    sessionCookie,                                             // Сессионная кука.
                                    ClientInfo.UserAgent,                                      // Информация о клиенте.
                                    Host,                                                      // Строка удаленного хоста.
                                    Port,
                                    Base64Converter.Encode(String.Format("{0}:{1}", UserName, Password)));

      // Second connection to the same Host and Port, opened only after the GET exchange has
      // succeeded.
      PostClient = SocketFactory.CreateClient(IsFirstFlag, IsSecondFlag);
      // Content-Length is the fixed text "32767 ", not the size of any body sent here; it
      // announces a long request body that the commands sent later fill. Host here is the bare
      // host name, and the Authorization line follows the same rule as in the GET request.
      String POSTrequest = String.Format("POST {0} {1}1\r\n" +
                                     "Content-Type: application/x-rtsp-tunnelled\r\n" +
                                     "x-sessioncookie: {2}\r\n" +
                                     "Content-Length: {3}\r\n" +
                                     "User-Agent: {4}\r\n" +
                                     "Host: {5}\r\n" +
                                     "Connection: Keep-Alive\r\n" +
                                     "Pragma: no-cache\r\n" +
                                     "Cache-Control: no-cache\r\n" +
                                     ((String.IsNullOrEmpty(UserName) && (String.IsNullOrEmpty(Password))) ? "" :
                                     "Authorization: Basic {6}\r\n") +
                                     "\r\n",
                                     StreamPath,                                                // Строка к серверу.
                                     HttpVersion,
                                     sessionCookie,
                                     "32767 ",                                                  // Начальное содержимое поля Content-Length.
                                     ClientInfo.UserAgent,                                      // Информация о клиенте.
                                     Host,                                                      // Строка удаленного хоста.
                                     Base64Converter.Encode(String.Format("{0}:{1}", UserName, Password)));

      // The GET connection must be connected before SendCommand, because SendCommand picks the
      // stream by command type and Init1 selects this client.
      _tcpClientContentType.Connect(Host, Port);
      // Init1 routes the write to the GET connection (see SendCommand).
      if (!SendCommand(GETrequest, RtspCommandType.Init1))
      {
        Logger.Log("Неудача при посылке GET-запроса камере.");
        return false;
      }

      // Read response
      string resp = ReceiveResponse(ResponseTimeout, RtspCommandType.Init1);
      // ReceiveResponse returns null both when no reply arrives and when reading throws, so the
      // two cases are not told apart here.
      if (resp == null)
      {
        Logger.Log("Ошибка при чтении ответа на GET-запрос.");
        return false;
      }

      // Parse response
      string result = StringUtils.GetFieldValue(resp, HttpVersion, new char[] { ' ' }, new char[] { ' ' });
      // The text GetFieldValue extracts after the HttpVersion marker must parse as exactly 200.
      // Any other code, or an empty result, fails without a log entry, and text that does not
      // parse throws into the catch below.
      if (String.IsNullOrEmpty(result) || (Convert.ToInt32(result) != 200))
        return false;

      // Reached only after a 200 on GET, so a rejected GET never opens the POST connection.
      PostClient.Connect(Host, Port);
      // Init2 routes the write to the POST connection.
      if (!SendCommand(POSTrequest, RtspCommandType.Init2))
      {
        Logger.Log("Неудача при посылке POST-запроса камере.");
        return false;
      }

      // Success means both requests were written and GET was answered with 200; the server's
      // handling of the POST is not checked here.
      return true;
    }
    catch (Exception ex)
    {
      Logger.LogError2(ex, "");
      return false;
    }
  }

  /// <summary>
  /// Routes a write by command type: Init1 goes to the GET client, and every other value, not only
  /// Init2, goes to the POST client. It returns false when the chosen client is null or its stream
  /// is null, and returns WriteCommand's result otherwise. Exceptions, such as GetStream on a
  /// client that is not connected, are logged and give false.
  /// </summary>
  protected override bool SendCommand(string Message, RtspCommandType commandType)
  {
    try
    {
      // Only Init1 reaches this branch; the else branch below handles all other command types.
      if (commandType == RtspCommandType.Init1)
      {
        if ((_tcpClientContentType != null)
          && (_tcpClientContentType.GetStream() != null)
        )
          return WriteCommand(_tcpClientContentType.GetStream(), Message, commandType);
      }
      // type === RtspCommandType.Init2
      else
        if ((PostClient != null)
          && (PostClient.GetStream() != null)
        )
          return WriteCommand(PostClient.GetStream(), Message, commandType);

      // Reached only when the selected client or its stream is null.
      return false;
    }
    catch (Exception ex)
    {
      Logger.LogError2(ex, "Ошибка при посылки данных камере при установлении соединения.");
      return false;
    }
  }

  /// <summary>
  /// Reads a reply only from the GET connection; commandType is passed through to ReadResponse but
  /// does not choose the connection. It returns null when that client is missing, when its stream
  /// is null, or when an exception is caught.
  /// </summary>
  protected override string ReceiveResponse(int timeout, RtspCommandType commandType)
  {
    try
    {
      // HeaderTerminator and the timeout are handed to ReadResponse, which decides where the reply
      // ends.
      if ((_tcpClientContentType != null)
        && (_tcpClientContentType.GetStream() != null)
      )
        return ReadResponse(_tcpClientContentType.GetStream(), HeaderTerminator, timeout, commandType);
      else return null;
    }
    catch (Exception ex)
    {
      Logger.LogError2(ex, "Ошибка при чтении данных с камеры по протоколу RTSP при установлении соединения.");
      return null;
    }
  }

  /// <summary>
  /// Unlike the other builders, OPTIONS always carries a Basic Authorization header and the current
  /// SessionId, whatever the Authentication mode is.
  /// </summary>
  protected override string BuildOptionsRequest()
  {
    // SessionState.CSeq++ puts the current value in the request and then advances it. For example,
    // with CSeq 3 the request carries 3 and SessionState is left at 4, so every Build call uses up
    // one sequence number even if the request is never sent.
    string req = String.Format("OPTIONS * RTSP/1.0\r\n" +
                               "CSeq: {0}\r\n" +
                               "User-Agent: {1}\r\n" +
                               "Session: {2}\r\n" +
                               "Authorization: Basic {3}\r\n" +
                               "\r\n",
                               SessionState.CSeq++,
                               ClientInfo.UserAgent,
                               SessionState.SessionId,
                               Base64Converter.Encode(String.Format("{0}:{1}", UserName, Password)));

    // The whole RTSP request, headers and blank line included, is returned Base64-encoded rather
    // than as plain text.
    return Base64Converter.Encode(req);
  }

  /// <summary>
  /// Accepts only status 200 after the "RTSP/1.0" marker. A missing code gives false, and a code
  /// that does not parse makes Convert.ToInt32 throw out of this method.
  /// </summary>
  protected override bool ParseOptionsResponse(string response)
  {
    // Same status-code lookup as the other Parse methods, keyed on "RTSP/1.0" with spaces as
    // delimiters on both sides.
    string strErrorCode = StringUtils.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
    if (String.IsNullOrEmpty(strErrorCode) || (Convert.ToInt32(strErrorCode) != 200))
      return false;

    return true;
  }

  /// <summary>
  /// While Authentication is still Undefined, DESCRIBE goes out with no Authorization header. After
  /// ParseDescribeResponse has picked a scheme from a 401 reply, the header is built from that
  /// scheme.
  /// </summary>
  protected override string BuildDescribeRequest()
  {
    string req = "";

    // Undefined is the state before any 401 has been parsed.
    if (Authentication == AuthenticationType.Undefined)
    {
      req = String.Format("DESCRIBE rtsp://{0}{1} RTSP/1.0\r\n" +
                          "CSeq: {2}\r\n" +
                          "User-Agent: {3}\r\n" +
                          "Accept: application/sdp\r\n" +
                          "\r\n",
                          Host,
                          StreamPath,
                          SessionState.CSeq++,
                          ClientInfo.UserAgent);
    }
    else
    {
      // With DigestWithQop none of the branches below changes this value, so the Authorization
      // line is sent with an empty value.
      string strAuthorizationInfo = "";
      if (Authentication == AuthenticationType.Basic)
      {
        // Check Basic authentication
        strAuthorizationInfo = @"Basic " +
            BasicAuthEncoder.EncodeBasic(UserName, Password);
      }
      else if (Authentication == AuthenticationType.DigestWithoutQop)
      {
        // Check Digest authentication
        strAuthorizationInfo = @"Digest " +
            BasicAuthEncoder.CreateMD5SessionResponse(UserName, Password,
            SessionState.AuthenticateHeader.Realm, SessionState.AuthenticateHeader.Nonce,
            "DESCRIBE", SessionState.AuthenticateHeader.Method, "");
      }
      else if (Authentication == AuthenticationType.DigestWithQop)
      {
        // Check authentication with complete QOP.
        strAuthorizationInfo = "";
      }

      req = String.Format("DESCRIBE rtsp://{0}{1} RTSP/1.0\r\n" +
                          "CSeq: {2}\r\n" +
                          "User-Agent: {3}\r\n" +
                          "Authorization: {4}\r\n" +
                          "Accept: application/sdp\r\n" +
                          "\r\n",
                          Host,
                          StreamPath,
                          SessionState.CSeq++,
                          ClientInfo.UserAgent,
                          strAuthorizationInfo);
    }

    // Returns the Base64 form of the request, like every other builder here.
    return Base64Converter.Encode(req); ;
  }

  /// <summary>
  /// Returns true only for status 200. A 401 is inspected to set Authentication, and the method
  /// still returns false, so the 401 itself counts as a failure while the chosen scheme applies to
  /// every later Build*Request call.
  /// </summary>
  protected override bool ParseDescribeResponse(string response)
  {
    string strErrorCode = StringUtils.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
    // 401 is handled before the general 200 check so that the challenge text can be read.
    if (!String.IsNullOrEmpty(strErrorCode) && (Convert.ToInt32(strErrorCode) == 401))
    {
      // Camera need authentication.

      // Retry with Basic authentication.
      if (response.Contains("Basic"))
      {
        // The checks are plain substring searches over the whole reply, and "Basic" is tested
        // first. A reply that offers both Basic and Digest therefore selects Basic.
        Authentication = AuthenticationType.Basic;
      }
      // Retry with Digest basic authentication (prior to QOP).
      else if (response.Contains("Digest") && !response.Contains("qop"))
      {
        // Digest is chosen here only when the text "qop" appears nowhere in the reply.
        Authentication = AuthenticationType.DigestWithoutQop;
        SessionState.AuthenticateHeader = new WWWAuthenticateHeader(response, @"rtsp://" + Host + StreamPath);
      }
      // Retry with Digest complete authentication (with QOP).
      else if (response.Contains("Digest") && response.Contains("qop"))
      {
        // No challenge is stored in this mode, and the builders send an empty Authorization value
        // for it.
        Authentication = AuthenticationType.DigestWithQop;
      }

      // If the reply contains neither "Basic" nor "Digest", Authentication keeps its earlier
      // value.
      return false;
    }

    // Any code other than 200, or an empty one, fails; a code that does not parse throws out of
    // this method.
    if (String.IsNullOrEmpty(strErrorCode) || (Convert.ToInt32(strErrorCode) != 200))
      return false;

    return true;
  }

  /// <summary>
  /// Builds SETUP for the video track with interleaved TCP transport. Unlike the audio and metadata
  /// SETUPs, it sends no Session header.
  /// </summary>
  protected override string BuildSetupVideoRequest()
  {
    string req = "";
    string sourceUriWithoutRequest = SessionState.CurrentMediaSource;

    if (Authentication == AuthenticationType.Undefined)
    {
      // A non-empty VideoControlUri is used as given, without being joined to the media source.
      req = String.Format("SETUP {0} RTSP/1.0\r\n" +
                          "CSeq: {1}\r\n" +
                          "User-Agent: {2}\r\n" +
                          "Transport: RTP/AVP/TCP;unicast\r\n" +
                          "\r\n",
                          SessionState.VideoControlUri == "" ? sourceUriWithoutRequest + ((sourceUriWithoutRequest.Substring(sourceUriWithoutRequest.Length - 1) == "/") ? SessionState.VideoControlStr : ("/" + SessionState.VideoControlStr)) : SessionState.VideoControlUri,   // Запрос и мета атрибут c= для видео после v= в sdp файле.
                          SessionState.CSeq++,                   // Увеличение счетчика.
                          ClientInfo.UserAgent);                 // Информация о клиенте.
    }
    else
    {
      string strAuthorizationInfo = "";
      if (Authentication == AuthenticationType.Basic)
      {
        // Check Basic authentication
        strAuthorizationInfo = @"Basic " +
            BasicAuthEncoder.EncodeBasic(UserName, Password);
      }
      else if (Authentication == AuthenticationType.DigestWithoutQop)
      {
        // Check Digest authentication
        strAuthorizationInfo = @"Digest " +
            BasicAuthEncoder.CreateMD5SessionResponse(UserName, Password,
            SessionState.AuthenticateHeader.Realm, SessionState.AuthenticateHeader.Nonce,
            "SETUP", SessionState.AuthenticateHeader.Method, "");
      }
      else if (Authentication == AuthenticationType.DigestWithQop)
      {
        // Check authentication with complete QOP.
        strAuthorizationInfo = "";
      }

      // Same target rule as the unauthenticated form, with the Authorization value chosen above
      // added.
      req = String.Format("SETUP {0} RTSP/1.0\r\n" +
                          "CSeq: {1}\r\n" +
                          "User-Agent: {2}\r\n" +
                          "Authorization: {3}\r\n" +
                          "Transport: RTP/AVP/TCP;unicast\r\n" +
                          "\r\n",
                          SessionState.VideoControlUri == "" ? sourceUriWithoutRequest + ((sourceUriWithoutRequest.Substring(sourceUriWithoutRequest.Length - 1) == "/") ? SessionState.VideoControlStr : ("/" + SessionState.VideoControlStr)) : SessionState.VideoControlUri,   // Запрос и мета атрибут c= для видео после v= в sdp файле.
                          SessionState.CSeq++,                   // Увеличение счетчика.
                          ClientInfo.UserAgent,                  // Информация о клиенте.
                          strAuthorizationInfo);
    }

    return Base64Converter.Encode(req); ;
  }

  protected override bool ParseSetupVideoResponse(string response)
  {
    string strErrorCode = StringUtils.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
    if (String.IsNullOrEmpty(strErrorCode) || (Convert.ToInt32(strErrorCode) != 200))
      return false;

    return true;
  }

  /// <summary>
  /// Builds SETUP for the audio track. It joins the URI the same way as the video SETUP, but reads
  /// the Audio* control values and adds the Session header. The query-stripped StreamPath computed
  /// first does not take part in the request text.
  /// </summary>
  protected override string BuildSetupAudioRequest()
  {
    string req = "";

    int pos = StreamPath.IndexOf("?");
    string srequestedUriWithoutRequest = string.Empty;
    if (pos == -1)
      srequestedUriWithoutRequest = StreamPath;
    else
      srequestedUriWithoutRequest = StreamPath.Substring(0, pos);

    // This joined source, not StreamPath, is the base for the SETUP target when AudioControlUri is
    // "".
    string sourceUriWithoutRequest = SessionState.CurrentMediaSource;

    if (Authentication == AuthenticationType.Undefined)
    {
      // Session carries the SessionId already held in SessionState.
      req = String.Format("SETUP {0} RTSP/1.0\r\n" +
                          "CSeq: {1}\r\n" +
                          "Session: {2}\r\n" +
                          "User-Agent: {3}\r\n" +
                          "Transport: RTP/AVP/TCP;unicast\r\n" +
                          "\r\n",
                          SessionState.AudioControlUri == "" ? sourceUriWithoutRequest + ((sourceUriWithoutRequest.Substring(sourceUriWithoutRequest.Length - 1) == "/") ? SessionState.AudioControlStr : ("/" + SessionState.AudioControlStr)) : SessionState.AudioControlUri,   // Запрос и мета атрибут c= для аудио после v= в sdp файле.
                          SessionState.CSeq++,                   // Увеличение счетчика.
                          SessionState.SessionId,
                          ClientInfo.UserAgent);                 // Информация о клиенте.
    }
    else
    {
      string strAuthorizationInfo = "";
      if (Authentication == AuthenticationType.Basic)
      {
        // Check Basic authentication
        strAuthorizationInfo = @"Basic " +
            BasicAuthEncoder.EncodeBasic(UserName, Password);
      }
      else if (Authentication == AuthenticationType.DigestWithoutQop)
      {
        // Check Digest authentication
        strAuthorizationInfo = @"Digest " +
            BasicAuthEncoder.CreateMD5SessionResponse(UserName, Password,
            SessionState.AuthenticateHeader.Realm, SessionState.AuthenticateHeader.Nonce,
            "SETUP", SessionState.AuthenticateHeader.Method, "");
      }
      else if (Authentication == AuthenticationType.DigestWithQop)
      {
        // Check authentication with complete QOP.
        strAuthorizationInfo = "";
      }

      // For Digest, the literal "SETUP" is passed with the stored challenge values, so each
      // request method gets its own digest response.
      req = String.Format("SETUP {0} RTSP/1.0\r\n" +
                          "CSeq: {1}\r\n" +
                          "Session: {2}\r\n" +
                          "User-Agent: {3}\r\n" +
                          "Authorization: {4}\r\n" +
                          "Transport: RTP/AVP/TCP;unicast\r\n" +
                          "\r\n",
                          SessionState.AudioControlUri == "" ? sourceUriWithoutRequest + ((sourceUriWithoutRequest.Substring(sourceUriWithoutRequest.Length - 1) == "/") ? SessionState.AudioControlStr : ("/" + SessionState.AudioControlStr)) : SessionState.AudioControlUri,   // Запрос и мета атрибут c= для аудио после v= в sdp файле.
                          SessionState.CSeq++,                   // Увеличение счетчика.
                          SessionState.SessionId,
                          ClientInfo.UserAgent,                  // Информация о клиенте.
                          strAuthorizationInfo);
    }

    return Base64Converter.Encode(req); ;
  }

  protected override bool ParseSetupAudioResponse(string response)
  {
    string strErrorCode = StringUtils.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
    if (String.IsNullOrEmpty(strErrorCode) || (Convert.ToInt32(strErrorCode) != 200))
      return false;

    return true;
  }

  /// <summary>
  /// Builds SETUP for the metadata track. It follows the same rules as the audio SETUP, but reads
  /// MetadataControlUri and MetadataControlStr.
  /// </summary>
  protected override string BuildSetupMetadataRequest()
  {
    string req = "";

    int pos = StreamPath.IndexOf("?");
    string srequestedUriWithoutRequest = string.Empty;
    if (pos == -1)
      srequestedUriWithoutRequest = StreamPath;
    else
      srequestedUriWithoutRequest = StreamPath.Substring(0, pos);

    string sourceUriWithoutRequest = SessionState.CurrentMediaSource;

    if (Authentication == AuthenticationType.Undefined)
    {
      // If MetadataControlUri is "", the target is CurrentMediaSource plus MetadataControlStr with
      // one "/" between them.
      req = String.Format("SETUP {0} RTSP/1.0\r\n" +
                          "CSeq: {1}\r\n" +
                          "Session: {2}\r\n" +
                          "User-Agent: {3}\r\n" +
                          "Transport: RTP/AVP/TCP;unicast\r\n" +
                          "\r\n",
                          SessionState.MetadataControlUri == "" ? sourceUriWithoutRequest + ((sourceUriWithoutRequest.Substring(sourceUriWithoutRequest.Length - 1) == "/") ? SessionState.MetadataControlStr : ("/" + SessionState.MetadataControlStr)) : SessionState.MetadataControlUri,   // Запрос и мета атрибут c= для метаданных после v= в sdp файле.
                          SessionState.CSeq++,                   // Увеличение счетчика.
                          SessionState.SessionId,
                          ClientInfo.UserAgent);                 // Информация о клиенте.
    }
    else
    {
      string strAuthorizationInfo = "";
      if (Authentication == AuthenticationType.Basic)
      {
        // Check Basic authentication
        strAuthorizationInfo = @"Basic " +
            BasicAuthEncoder.EncodeBasic(UserName, Password);
      }
      else if (Authentication == AuthenticationType.DigestWithoutQop)
      {
        // Check Digest authentication
        strAuthorizationInfo = @"Digest " +
            BasicAuthEncoder.CreateMD5SessionResponse(UserName, Password,
            SessionState.AuthenticateHeader.Realm, SessionState.AuthenticateHeader.Nonce,
            "SETUP", SessionState.AuthenticateHeader.Method, "");
      }
      else if (Authentication == AuthenticationType.DigestWithQop)
      {
        // Check authentication with complete QOP.
        strAuthorizationInfo = "";
      }

      req = String.Format("SETUP {0} RTSP/1.0\r\n" +
                          "CSeq: {1}\r\n" +
                          "Session: {2}\r\n" +
                          "User-Agent: {3}\r\n" +
                          "Authorization: {4}\r\n" +
                          "Transport: RTP/AVP/TCP;unicast\r\n" +
                          "\r\n",
                          SessionState.MetadataControlUri == "" ? sourceUriWithoutRequest + ((sourceUriWithoutRequest.Substring(sourceUriWithoutRequest.Length - 1) == "/") ? SessionState.MetadataControlStr : ("/" + SessionState.MetadataControlStr)) : SessionState.MetadataControlUri,   // Запрос и мета атрибут c= для метаданных после v= в sdp файле.
                          SessionState.CSeq++,                   // Увеличение счетчика.
                          SessionState.SessionId,
                          ClientInfo.UserAgent,                  // Информация о клиенте.
                          strAuthorizationInfo);
    }

    return Base64Converter.Encode(req);
  }

  protected override bool ParseSetupMetadataResponse(string response)
  {
    string strErrorCode = StringUtils.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
    if (String.IsNullOrEmpty(strErrorCode) || (Convert.ToInt32(strErrorCode) != 200))
      return false;

    return true;
  }

  /// <summary>
  /// Builds PLAY for the whole CurrentMediaSource instead of a single track. Range npt=0.000- asks
  /// for playback from time zero with no end point, and the request carries the SessionId.
  /// </summary>
  protected override string BuildPlayRequest()
  {
    string req = "";

    if (Authentication == AuthenticationType.Undefined)
    {
      // In this request the Range header comes before Session; the authorized form below puts
      // Authorization between them.
      req = String.Format("PLAY {0} RTSP/1.0\r\n" +
                          "CSeq: {1}\r\n" +
                          "User-Agent: {2}\r\n" +
                          "Range: npt=0.000-\r\n" +
                          "Session: {3}\r\n" +
                          "\r\n",
                          SessionState.CurrentMediaSource,       // Запрос.
                          SessionState.CSeq++,                   // Увеличение счетчика.
                          ClientInfo.UserAgent,                  // Информация о клиенте.
                          SessionState.SessionId);               // Текущая сессия.
    }
    else
    {
      string strAuthorizationInfo = "";
      if (Authentication == AuthenticationType.Basic)
      {
        // Check Basic authentication
        strAuthorizationInfo = @"Basic " +
            BasicAuthEncoder.EncodeBasic(UserName, Password);
      }
      else if (Authentication == AuthenticationType.DigestWithoutQop)
      {
        // Check Digest authentication
        strAuthorizationInfo = @"Digest " +
            BasicAuthEncoder.CreateMD5SessionResponse(UserName, Password,
            SessionState.AuthenticateHeader.Realm, SessionState.AuthenticateHeader.Nonce,
            "PLAY", SessionState.AuthenticateHeader.Method, "");
      }
      else if (Authentication == AuthenticationType.DigestWithQop)
      {
        // Check authentication with complete QOP.
        strAuthorizationInfo = "";
      }

      // The Digest branch above passes "PLAY" as the method for the digest calculation.
      req = String.Format("PLAY {0} RTSP/1.0\r\n" +
                          "CSeq: {1}\r\n" +
                          "User-Agent: {2}\r\n" +
                          "Range: npt=0.000-\r\n" +
                          "Authorization: {3}\r\n" +
                          "Session: {4}\r\n" +
                          "\r\n",
                          SessionState.CurrentMediaSource,       // Запрос.
                          SessionState.CSeq++,                   // Увеличение счетчика.
                          ClientInfo.UserAgent,                  // Информация о клиенте.
                          strAuthorizationInfo,
                          SessionState.SessionId);               // Текущая сессия.
    }

    // Returns the Base64 form of the request.
    return Base64Converter.Encode(req);
  }

  /// <summary>
  /// Succeeds only on status 200; a code that does not parse throws out of this method.
  /// </summary>
  protected override bool ParsePlayResponse(string response)
  {
    string strErrorCode = StringUtils.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
    if (String.IsNullOrEmpty(strErrorCode) || (Convert.ToInt32(strErrorCode) != 200))
      return false;

    return true;
  }

  /// <summary>
  /// Builds TEARDOWN for CurrentMediaSource with the SessionId, using the same Authorization choice
  /// as the other builders.
  /// </summary>
  protected override string BuildTeardownRequest()
  {
    string req = "";

    if (Authentication == AuthenticationType.Undefined)
    {
      // TEARDOWN also advances CSeq, so building it uses up a sequence number even if it is never
      // sent.
      req = String.Format("TEARDOWN {0} RTSP/1.0\r\n" +
                          "CSeq: {1}\r\n" +
                          "User-Agent: {2}\r\n" +
                          "Session: {3}\r\n" +
                          "\r\n",
                          SessionState.CurrentMediaSource,       // Запрос.
                          SessionState.CSeq++,                   // Увеличение счетчика.
                          ClientInfo.UserAgent,                  // Информация о клиенте.
                          SessionState.SessionId);               // Текущая сессия.
    }
    else
    {
      string strAuthorizationInfo = "";
      if (Authentication == AuthenticationType.Basic)
      {
        // Check Basic authentication
        strAuthorizationInfo = @"Basic " +
            BasicAuthEncoder.EncodeBasic(UserName, Password);
      }
      else if (Authentication == AuthenticationType.DigestWithoutQop)
      {
        // Check Digest authentication
        strAuthorizationInfo = @"Digest " +
            BasicAuthEncoder.CreateMD5SessionResponse(UserName, Password,
            SessionState.AuthenticateHeader.Realm, SessionState.AuthenticateHeader.Nonce,
            "TEARDOWN", SessionState.AuthenticateHeader.Method, "");
      }
      else if (Authentication == AuthenticationType.DigestWithQop)
      {
        // Check authentication with complete QOP.
        strAuthorizationInfo = "";
      }

      req = String.Format("TEARDOWN {0} RTSP/1.0\r\n" +
                          "CSeq: {1}\r\n" +
                          "User-Agent: {2}\r\n" +
                          "Authorization: {3}\r\n" +
                          "Session: {4}\r\n" +
                          "\r\n",
                          SessionState.CurrentMediaSource,       // Запрос.
                          SessionState.CSeq++,                   // Увеличение счетчика.
                          ClientInfo.UserAgent,                  // Информация о клиенте.
                          strAuthorizationInfo,
                          SessionState.SessionId);               // Текущая сессия.
    }

    return Base64Converter.Encode(req); ;
  }

  /// <summary>
  /// Succeeds only on status 200, using the same status lookup as the other Parse methods.
  /// </summary>
  protected override bool ParseTeardownResponse(string response)
  {
    string strErrorCode = StringUtils.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
    if (String.IsNullOrEmpty(strErrorCode) || (Convert.ToInt32(strErrorCode) != 200))
      return false;

    return true;
  }
}
