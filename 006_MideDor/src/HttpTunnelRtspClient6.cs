using System;
using System.Net;
using System.Net.Sockets;

using MideDor.MimeNo.SimpleIP.Basic.RTP.Core;



/// <summary>
/// The Real Time Streaming Protocol (RTSP) Version 1.0 is an application-level
/// protocol for control over the delivery of data with real-time properties.
/// RTSP provides an extensible framework to enable controlled, on-demand
/// delivery of real-time data, such as audio and video. Sources of data can
/// include both live data feeds and stored clips.
/// This object provides methods for connecting and communicating with an RTSP
/// server using HTTP tunnelling.
/// </summary>
public abstract class HttpTunnelRtspClient6 : Rtsp
{

  #region Variables and Properies (Protected)
  /// <summary>
  /// TCP client of the HTTP GET channel. The GET request is sent here
  /// and all server responses are read from this connection.
  /// </summary>
  protected TcpClient client_CommandsRequest;

  /// <summary>
  /// TCP client of the HTTP POST channel, on which the RTSP commands
  /// are sent to the server.
  /// </summary>
  protected TcpClient DataSocket;

  /// <summary>
  /// Variable used for HTTP tunnelling communication.
  /// </summary>
  protected string HttpVersion = "HTTP/1.";
  #endregion







  #region Constructors and Destructors
  /// <summary>
  /// Initializes a new instance of the <see cref="HttpTunnelRtspClient6"/> class.
  /// This constructor intantiates a new basic RTSP HTTP tunnelled object.
  /// </summary>
  /// <param name="username">The user name.</param>
  /// <param name="password">The password.</param>
  /// <param name="networkStreamingMethod">What <see cref="NetworkStreamType">NetworkStreamType</see> to use.</param>
  /// <param name="remoteHost">The remote RTSP server to connect to.</param>
  /// <param name="remotePort">Primary port used for communication with
  /// an RTSP.  This is usually port 554.</param>
  /// <param name="rtspResource">Pass the RTSP URL format string. For example, a valid
  /// url format looks like: /profile1/media.smp</param>
  /// <param name="logRTSPCommands">A flag indicating if RTSP commands should be logged.</param>
  /// <param name="logRTSPResponses">A flag indicating if RTSP responses should be logged.</param>
  public HttpTunnelRtspClient6(
      string username,
      string password,
      NetworkStreamType networkStreamingMethod,
      string remoteHost,
      int remotePort,
      string rtspResource,
      bool logRTSPCommands,
      bool logRTSPResponses) :
      base(username, password, networkStreamingMethod, remoteHost, remotePort, rtspResource, logRTSPCommands, logRTSPResponses)
  {
  }
  #endregion




  #region Methods (Public)
  /// <summary>
  /// Exits the RTSP object and closes both tunnel connections.
  /// </summary>
  /// <returns></returns>
  public override bool TryTeardown()
  {
    // The base teardown runs first, while both tunnel connections are still open.
    bool success = base.TryTeardown();

    try
    {
      if (this.client_CommandsRequest != null)
      {
        // Send and receive timeouts of 1 ms are set before Close so that closing does not wait
        // long on a stalled peer.
        this.client_CommandsRequest.SendTimeout = 1;
        this.client_CommandsRequest.ReceiveTimeout = 1;
        this.client_CommandsRequest.Close();
        // The field is cleared so a repeated teardown skips this block.
        this.client_CommandsRequest = null;
      }
    }
    catch (Exception ex)
    {
      Logger.WriteExceptionInfo(ex, "");
      success = false;
    }

    // Each connection is closed in its own try block, so a failure on the GET channel still lets
    // the POST channel close; either failure makes the result false.
    try
    {
      if (this.DataSocket != null)
      {
        this.DataSocket.SendTimeout = 1;
        this.DataSocket.ReceiveTimeout = 1;
        this.DataSocket.Close();
        this.DataSocket = null;
      }
    }
    catch (Exception ex)
    {
      Logger.WriteExceptionInfo(ex, "");
      success = false;
    }

    return success;
  }

  #endregion





  #region Methods (Protected)
  /// <summary>
  /// This method is used to initialize an HTTP tunnel connection with an RTSP Server.
  /// </summary>
  /// <returns>TRUE if successful, otherwise FALSE.</returns>
  protected override bool ConnectToCamera()
  {
    try
    {
      #region Variables
      // The cookie is a new Guid for each tunnel. The GET and the POST below must carry this same
      // value so the server can pair the two connections into one tunnel.
      string sessionCookie = Guid.NewGuid().ToString("N");
      string request = string.Empty;
      string postRequest = string.Empty;
      string postAuthorization = "";
      #endregion


      #region Open Client and Server Connections
      // Two separate TCP clients are needed because the tunnel uses one connection for the GET
      // channel and one for the POST channel.
      this.client_CommandsRequest = SocketFactory.CreateClient(this.UseTcp, this.UseBasicAuth);
      this.DataSocket = SocketFactory.CreateClient(this.UseTcp, this.UseBasicAuth);
      #endregion


      #region Build GET Request
      // Only the GET channel connects here; the POST channel connects later, once the GET has been
      // accepted and the authorization is known.
      this.client_CommandsRequest.Connect(this.Host, this.Port);

      // HttpVersion is "HTTP/1." and the format adds the literal "1", giving "HTTP/1.1" on the
      // request line. The same prefix is used to read the reply's status, so both "HTTP/1.0" and
      // "HTTP/1.1" status lines match.
      request = String.Format("GET {0} {1}1\r\nx-sessioncookie: {2}\r\nUser-Agent: {3}\r\nHost: {4}\r\nConnection: Keep-Alive\r\nAccept: application/x-rtsp-tunnelled\r\nPragma: no-cache\r\nCache-Control: no-cache\r\n\r\n",
                                   this.Path, this.HttpVersion, sessionCookie, ClientInfo.UserAgent, this.Host);
      #endregion


      #region Send GET Request
      // Init1 routes the request to the GET channel, which is also where every reply is read.
      if (!SendRequest(request, RtspCommandType.Init1))
      {
        Logger.Log("Неудача при посылке GET-запроса камере.");
        return false;
      }


      string getResponse = ReceiveResponse(this.TimeoutMilliseconds, RtspCommandType.Init1);
      if (getResponse == null)
      {
        Logger.Log("Ошибка при чтении ответа на GET-запрос.");
        return false;
      }

      // The status is the field after "HTTP/1." up to the next space, such as "401" or "200". A
      // non-numeric value makes Convert.ToInt32 throw, which the outer catch turns into a false
      // result.
      string getResponseStatus = StringManipulation.GetFieldValue(getResponse, this.HttpVersion, new char[] { ' ' }, new char[] { ' ' });
      if (getResponseStatus != "" && Convert.ToInt32(getResponseStatus) == 401)
      {
        #region GET Responded to Request With Status Code 401
        // BASIC authentication line
        if (getResponse.Contains("Basic"))
        {
          // "Basic" is tested before "Digest", so a challenge that mentions both is treated as
          // Basic.
          this.AuthenticationMode = AuthenticationType.Basic;
        }

        // Otherwise this could be DIGEST authentication line
        else if (getResponse.Contains("Digest"))
        {
          this.AuthenticationMode = AuthenticationType.DigestNoneQop;
          this.Session.AuthChallenge = new DigestChallenge7(getResponse, "rtsp://" + this.Host + ":" + this.Port + this.Path);
        }


        // Build Authorization response and track
        // whether authorization is Basic or Digest
        if (this.AuthenticationMode == AuthenticationType.Basic)
        {
          // In Basic mode this value depends only on the user name and password, so it is the same
          // for every request.
          postAuthorization = "Basic " + AuthenticationHelper.ComputeBasicAuthToken(this.UserName, this.Password);
        }
        else if (this.AuthenticationMode == AuthenticationType.DigestNoneQop)
        {
          // The method name is part of the digest, so "GET" is used here and each later request
          // passes its own method.
          postAuthorization = "Digest " + BasicAuthEncoder.EncodeDigest(this.UserName, this.Password, this.Session.AuthChallenge.Realm, this.Session.AuthChallenge.Nonce, "GET", this.Session.AuthChallenge.DigestUri, "");
        }
        else if (this.AuthenticationMode == AuthenticationType.DigestAuthQop)
        {
          postAuthorization = "Digest " + BasicAuthEncoder.EncodeDigestQop(this.UserName, this.Password, this.Session.AuthChallenge.Realm, this.Session.AuthChallenge.Nonce,
          int.Parse(this.Session.AuthChallenge.NonceCount), this.Session.AuthChallenge.CNonce, this.Session.AuthChallenge.Qop, "GET", this.Session.AuthChallenge.DigestUri, "");
        }


        // Re-send the GET command with authentication information added
        request = String.Format("GET {0} {1}1\r\nx-sessioncookie: {2}\r\nUser-Agent: {3}\r\nHost: {4}\r\nConnection: Keep-Alive\r\nAccept: application/x-rtsp-tunnelled\r\nPragma: no-cache\r\nCache-Control: no-cache\r\nAuthorization: {5}\r\n\r\n",
                                 this.Path, this.HttpVersion, sessionCookie, ClientInfo.UserAgent, this.Host, postAuthorization);
        // The closed client is replaced with a new TcpClient and connected again before the
        // authorized GET is resent on it.
        client_CommandsRequest.Close();
        client_CommandsRequest = SocketFactory.CreateClient(this.UseTcp, this.UseBasicAuth);
        this.client_CommandsRequest.Connect(this.Host, this.Port);

          if (!SendRequest(request, RtspCommandType.Init1))
        {
          Logger.Log("Неудача при посылке GET-запроса камере.");
          return false;
        }

        getResponse = ReceiveResponse(this.TimeoutMilliseconds, RtspCommandType.Init1);
        if (getResponse == null)
        {
          Logger.Log("Ошибка при чтении ответа на GET-запрос.");
          return false;
        }
        else
        {
          getResponseStatus = StringManipulation.GetFieldValue(getResponse, this.HttpVersion, new char[] { ' ' }, new char[] { ' ' });
          // After the retry only 200 is accepted; a second 401 or any other status ends the
          // connection attempt.
          if (getResponseStatus == string.Empty || Convert.ToInt32(getResponseStatus) != (int)HttpStatusCode.OK)
            return false;
        }
        #endregion
      }
      else
      {
        // Without a challenge only 200 is accepted; an empty status also fails.
        if (getResponseStatus == string.Empty || Convert.ToInt32(getResponseStatus) != (int)HttpStatusCode.OK)
          return false;
      }
      #endregion


      #region Build POST Request
      // The POST needs its own Authorization value because the digest covers the method, which is
      // now "POST".
      if (this.AuthenticationMode == AuthenticationType.Basic)
      {
        postAuthorization = "Basic " + AuthenticationHelper.ComputeBasicAuthToken(this.UserName, this.Password);
      }
      else if (this.AuthenticationMode == AuthenticationType.DigestNoneQop)
      {
        postAuthorization = "Digest " + BasicAuthEncoder.EncodeDigest(this.UserName, this.Password, this.Session.AuthChallenge.Realm, this.Session.AuthChallenge.Nonce, "POST", this.Session.AuthChallenge.DigestUri, "");
      }
      else if (this.AuthenticationMode == AuthenticationType.DigestAuthQop)
      {
        postAuthorization = "Digest " + BasicAuthEncoder.EncodeDigestQop(this.UserName, this.Password, this.Session.AuthChallenge.Realm, this.Session.AuthChallenge.Nonce,
        int.Parse(this.Session.AuthChallenge.NonceCount), this.Session.AuthChallenge.CNonce, this.Session.AuthChallenge.Qop, "POST", this.Session.AuthChallenge.DigestUri, "");
      }



      // Build POST command
      if (this.AuthenticationMode == AuthenticationType.None)
      {
        // Content-Length is fixed at 32767 so the POST body stays open and every later encoded
        // command can be written into it as more body data.
        postRequest = String.Format("POST {0} {1}1\r\nContent-Type: application/x-rtsp-tunnelled\r\nx-sessioncookie: {2}\r\nContent-Length: {3}\r\nUser-Agent: {4}\r\nHost: {5}\r\nConnection: Keep-Alive\r\nPragma: no-cache\r\nCache-Control: no-cache\r\n\r\n",
                                      this.Path, this.HttpVersion, sessionCookie, "32767", ClientInfo.UserAgent, this.Host);
      }
      else
      {
        postRequest = String.Format("POST {0} {1}1\r\nContent-Type: application/x-rtsp-tunnelled\r\nx-sessioncookie: {2}\r\nContent-Length: {3}\r\nUser-Agent: {4}\r\nHost: {5}\r\nConnection: Keep-Alive\r\nPragma: no-cache\r\nCache-Control: no-cache\r\nAuthorization: {6}\r\n\r\n",
                                      this.Path, this.HttpVersion, sessionCookie, "32767", ClientInfo.UserAgent, this.Host, postAuthorization);
      }


      // The POST channel connects only after the GET has succeeded, so the server already knows
      // the cookie when the POST arrives.
      this.DataSocket.Connect(this.Host, this.Port);
      #endregion


      #region Send POST Request
      // No reply is read for the POST; any server answer comes back on the GET channel.
      if (!SendRequest(postRequest, RtspCommandType.Init2))
      {
        Logger.Log("Неудача при посылке POST-запроса камере.");
        return false;
      }
      #endregion


      #region Return
      // Success here means only that both channels are open and the POST headers were sent; the
      // RTSP exchange itself has not started.
      return true;
      #endregion
    }
    catch (Exception ex)
    {
      // Any exception, including a failed connect or a non-numeric status, is logged and reported
      // as false.
      Logger.WriteExceptionInfo(ex, "");
      return false;
    }
  }


  /// <summary>
  /// Sends a request.
  /// </summary>
  /// <param name="command">The command.</param>
  /// <param name="typeOfCommand">Specifies whether the command is sent on the GET
  /// channel (Init1) or on the POST channel.</param>
  /// <returns>TRUE if the data was sent successfully; Otherwise FALSE.</returns>
  protected override bool SendRequest(string command, RtspCommandType typeOfCommand)
  {
    try
    {
      // Only Init1 goes to the GET channel; every other command type, Init2 and the RTSP commands
      // alike, is written to the POST channel.
      if (typeOfCommand == RtspCommandType.Init1)
      {
        // GetStream throws when the client is not connected; the catch below turns that into
        // false.
        if (this.client_CommandsRequest != null && this.client_CommandsRequest.GetStream() != null)
          return Rtsp.WriteRequest(this.client_CommandsRequest.GetStream(), command, typeOfCommand);
      }
      else
      {
        if (this.DataSocket != null && this.DataSocket.GetStream() != null)
          return Rtsp.WriteRequest(this.DataSocket.GetStream(), command, typeOfCommand);
      }

      // This is reached when the target client is null.
      return false;
    }
    catch (Exception ex)
    {
      Logger.WriteExceptionInfo(ex, "Ошибка при посылки данных камере при установлении соединения.");
      return false;
    }
  }

  /// <summary>
  /// When the HTTP tunnel protocol is used, different connections are used to send
  /// commands and receive server responses. Commands are sent on the POST channel and the
  /// responses are received on the GET channel.
  /// </summary>
  /// <param name="timeout">The read timeout in milliseconds.</param>
  /// <param name="typeOfResponse">Specifies whether the response read to the buffer is 
  /// the first or second headers (used only in tunnelling by subclasses).</param>
  /// <returns>
  /// The string the camera responded with.
  /// </returns>
  protected override string ReceiveResponse(int timeout, RtspCommandType typeOfResponse)
  {
    try
    {
      // Replies are always read from the GET channel, whatever typeOfResponse says.
      if (this.client_CommandsRequest != null && this.client_CommandsRequest.GetStream() != null)
        return Rtsp.ReadResponse(this.client_CommandsRequest.GetStream(), HeaderTerminator, timeout, typeOfResponse);

      // A null result means no readable channel; callers treat null as a failed read.
      return null;
    }
    catch (Exception ex)
    {
      Logger.WriteExceptionInfo(ex, "Ошибка при чтении данных с камеры по протоколу RTSP при установлении соединения.");
      return null;
    }
  }

  /// <summary>
  /// Builds OPTIONS request.
  /// </summary>
  /// <returns>The OPTIONS request.</returns>
  protected override string BuildOptionsRequest()
  {
    string request = "";

    if (this.AuthenticationMode == AuthenticationType.None)
    {
      // Each build increments the CSeq, so building a request that is never sent still uses up a
      // sequence number.
      request =
          String.Format("OPTIONS * RTSP/1.0\r\nCSeq: {0}\r\nUser-Agent: {1}\r\nSession: {2}\r\n\r\n",
          this.Session.SequenceNumber++, ClientInfo.UserAgent, this.Session.SessionId);
    }
    else
    {
      string authorization = "";

      if (this.AuthenticationMode == AuthenticationType.Basic)
      {
        authorization = "Basic " + AuthenticationHelper.ComputeBasicAuthToken(this.UserName, this.Password);
      }
      else if (this.AuthenticationMode == AuthenticationType.DigestNoneQop)
      {
        authorization = "Digest " + BasicAuthEncoder.EncodeDigest(this.UserName, this.Password, this.Session.AuthChallenge.Realm, this.Session.AuthChallenge.Nonce, "OPTIONS", this.Session.AuthChallenge.DigestUri, "");
      }
      else if (this.AuthenticationMode == AuthenticationType.DigestAuthQop)
      {
        // int.Parse throws if NonceCount is not a number, and there is no catch in this method.
        authorization = "Digest " + BasicAuthEncoder.EncodeDigestQop(this.UserName, this.Password, this.Session.AuthChallenge.Realm, this.Session.AuthChallenge.Nonce,
        int.Parse(this.Session.AuthChallenge.NonceCount), this.Session.AuthChallenge.CNonce, this.Session.AuthChallenge.Qop, "OPTIONS", this.Session.AuthChallenge.DigestUri, "");
      }

      request =
          String.Format("OPTIONS * RTSP/1.0\r\nCSeq: {0}\r\nUser-Agent: {1}\r\nSession: {2}\r\nAuthorization: {3}\r\n\r\n",
          this.Session.SequenceNumber++, ClientInfo.UserAgent, this.Session.SessionId, authorization);
    }

    // Commands sent inside the POST body are Base64-encoded; only the reply on the GET channel
    // arrives as plain text.
    return Base64Encoder.Encode(request);
  }

  /// <summary>
  /// This method is used to check if the OPTIONS response returned successfully.
  /// </summary>
  /// <param name="response">The response.</param>
  /// <returns></returns>
  protected override bool IsOptionsResponseValid(string response)
  {
    // RTSP replies start with "RTSP/1.0", so the status is the field after that prefix.
    string status = StringManipulation.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
    // Only 200 counts as valid; an empty or non-numeric status fails here, and a non-numeric one
    // throws from Convert.ToInt32.
    if (status == string.Empty || Convert.ToInt32(status) != (int)HttpStatusCode.OK)
      return false;

    return true;
  }

  /// <summary>
  /// Builds DESCRIBE request.
  /// </summary>
  /// <returns>The DESCRIBE request.</returns>
  protected override string BuildDescribeRequest()
  {
    string request = "";

    #region No Authentication/Basic Authentication
    if (this.AuthenticationMode == AuthenticationType.None)
    {
      request = String.Format("DESCRIBE rtsp://{0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nAccept: application/sdp\r\n\r\n",
          this.Host, this.Path, this.Session.SequenceNumber++, ClientInfo.UserAgent);
    }
    else
    {
      string authorization = "";

      if (this.AuthenticationMode == AuthenticationType.Basic)
      {
        authorization = "Basic " + AuthenticationHelper.ComputeBasicAuthToken(this.UserName, this.Password);
      }
      else if (this.AuthenticationMode == AuthenticationType.DigestNoneQop)
      {
        authorization = "Digest " + BasicAuthEncoder.EncodeDigest(this.UserName, this.Password, this.Session.AuthChallenge.Realm, this.Session.AuthChallenge.Nonce, "DESCRIBE", this.Session.AuthChallenge.DigestUri, "");
      }
      else if (this.AuthenticationMode == AuthenticationType.DigestAuthQop)
      {
        authorization = "Digest " + BasicAuthEncoder.EncodeDigestQop(this.UserName, this.Password, this.Session.AuthChallenge.Realm, this.Session.AuthChallenge.Nonce,
        int.Parse(this.Session.AuthChallenge.NonceCount), this.Session.AuthChallenge.CNonce, this.Session.AuthChallenge.Qop, "DESCRIBE", this.Session.AuthChallenge.DigestUri, "");
      }
      request = String.Format("DESCRIBE rtsp://{0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nAuthorization: {4}\r\nAccept: application/sdp\r\n\r\n",
          this.Host, this.Path, this.Session.SequenceNumber++, ClientInfo.UserAgent, authorization);
    }
    #endregion

    return Base64Encoder.Encode(request);
  }


  /// <summary>
  /// This method is used to check if the DESCRIBE response returned successfully.
  /// </summary>
  /// <param name="response">The response.</param>
  /// <returns></returns>
  protected override bool ParseDescribeResponse(string response)
  {
    #region DESCRIBE
    string status = StringManipulation.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
    // On 401 the mode and challenge are stored so that the next built request carries credentials,
    // yet false is still returned for this reply.
    if (status != "" && Convert.ToInt32(status) == (int)HttpStatusCode.Unauthorized)
    {
      #region 401
      // BASIC authentication line
      if (response.Contains("Basic"))
      {
        this.AuthenticationMode = AuthenticationType.Basic;
      }

      // Otherwise this could be DIGEST authentication line
      else if (response.Contains("Digest"))
      {
        this.AuthenticationMode = AuthenticationType.DigestNoneQop;
        this.Session.AuthChallenge = new DigestChallenge7(response, "rtsp://" + this.Host + this.Path);
      }


      return false;
      #endregion
    }
    else if (status == string.Empty || Convert.ToInt32(status) != (int)HttpStatusCode.OK)
      return false;
    #endregion

    return true;
  }

  /// <summary>
  /// Builds SETUP request for the video track.
  /// </summary>
  /// <returns>The SETUP request.</returns>
  protected override string BuildSetupVideoRequest()
  {
    string request = "";

    // BaseUrl must be non-empty, because Substring(Length - 1) on an empty string throws.
    string uri = this.Session.BaseUrl;

    #region No Authentication/Basic Authentication
    if (this.AuthenticationMode == AuthenticationType.None)
    {
      request = String.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n",
          (this.Session.VideoTrackUrl == "" ? uri + (uri.Substring(uri.Length - 1) == "/" ? this.Session.VideoControl : "/" + this.Session.VideoControl) : this.Session.VideoTrackUrl), this.Session.SequenceNumber++, ClientInfo.UserAgent);
    }
    else
    {
      string authorization = "";

      if (this.AuthenticationMode == AuthenticationType.Basic)
      {
        authorization = "Basic " + AuthenticationHelper.ComputeBasicAuthToken(this.UserName, this.Password);
      }
      else if (this.AuthenticationMode == AuthenticationType.DigestNoneQop)
      {
        authorization = "Digest " + BasicAuthEncoder.EncodeDigest(this.UserName, this.Password, this.Session.AuthChallenge.Realm, this.Session.AuthChallenge.Nonce, "SETUP", this.Session.AuthChallenge.DigestUri, "");
      }
      else if (this.AuthenticationMode == AuthenticationType.DigestAuthQop)
      {
        authorization = "Digest " + BasicAuthEncoder.EncodeDigestQop(this.UserName, this.Password, this.Session.AuthChallenge.Realm, this.Session.AuthChallenge.Nonce,
        int.Parse(this.Session.AuthChallenge.NonceCount), this.Session.AuthChallenge.CNonce, this.Session.AuthChallenge.Qop, "SETUP", this.Session.AuthChallenge.DigestUri, "");
      }

      request = String.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nAuthorization: {3}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n",
          (this.Session.VideoTrackUrl == "" ? uri + (uri.Substring(uri.Length - 1) == "/" ? this.Session.VideoControl : "/" + this.Session.VideoControl) : this.Session.VideoTrackUrl), this.Session.SequenceNumber++, ClientInfo.UserAgent, authorization);
    }
    #endregion

    return Base64Encoder.Encode(request);
  }

  /// <summary>
  /// This method is used to check if the SETUP response returned successfully.
  /// </summary>
  /// <param name="response">The response.</param>
  /// <returns></returns>
  protected override bool ParseSetupVideoResponse(string response)
  {
    string status = StringManipulation.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
    if (status == string.Empty || Convert.ToInt32(status) != (int)HttpStatusCode.OK)
      return false;

    return true;
  }

  /// <summary>
  /// Builds SETUP request for the audio track.
  /// </summary>
  /// <returns>The SETUP request.</returns>
  protected override string BuildSetupAudioRequest()
  {
    string uri = this.Session.BaseUrl;

    string request = "";

    #region No Authentication/Basic Authentication
    if (this.AuthenticationMode == AuthenticationType.None)
    {
      // The audio SETUP includes the Session header, so SessionId should already be set when this
      // request is built.
      request = String.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nSession: {2}\r\nUser-Agent: {3}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n",
          (this.Session.AudioTrackUrl == "" ? uri + (uri.Substring(uri.Length - 1) == "/" ? this.Session.AudioControl : "/" + this.Session.AudioControl) : this.Session.AudioTrackUrl), this.Session.SequenceNumber++, this.Session.SessionId, ClientInfo.UserAgent);
    }
    else
    {
      string authorization = "";

      if (this.AuthenticationMode == AuthenticationType.Basic)
      {
        authorization = "Basic " + AuthenticationHelper.ComputeBasicAuthToken(this.UserName, this.Password);
      }
      else if (this.AuthenticationMode == AuthenticationType.DigestNoneQop)
      {
        authorization = "Digest " + BasicAuthEncoder.EncodeDigest(this.UserName, this.Password, this.Session.AuthChallenge.Realm, this.Session.AuthChallenge.Nonce, "SETUP", this.Session.AuthChallenge.DigestUri, "");
      }
      else if (this.AuthenticationMode == AuthenticationType.DigestAuthQop)
      {
        authorization = "Digest " + BasicAuthEncoder.EncodeDigestQop(this.UserName, this.Password, this.Session.AuthChallenge.Realm, this.Session.AuthChallenge.Nonce,
        int.Parse(this.Session.AuthChallenge.NonceCount), this.Session.AuthChallenge.CNonce, this.Session.AuthChallenge.Qop, "SETUP", this.Session.AuthChallenge.DigestUri, "");
      }

      request = String.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nSession: {2}\r\nUser-Agent: {3}\r\nAuthorization: {4}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n",
          (this.Session.AudioTrackUrl == "" ? uri + (uri.Substring(uri.Length - 1) == "/" ? this.Session.AudioControl : "/" + this.Session.AudioControl) : this.Session.AudioTrackUrl), this.Session.SequenceNumber++, this.Session.SessionId, ClientInfo.UserAgent, authorization);
    }
    #endregion

    return Base64Encoder.Encode(request);
  }

  /// <summary>
  /// This method is used to check if the SETUP response returned successfully.
  /// </summary>
  /// <param name="response">The response.</param>
  /// <returns></returns>
  protected override bool ParseSetupAudioResponse(string response)
  {
    string status = StringManipulation.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
    if (status == string.Empty || Convert.ToInt32(status) != (int)HttpStatusCode.OK)
      return false;

    return true;
  }

  /// <summary>
  /// Builds SETUP request for the metadata track.
  /// </summary>
  /// <returns>The SETUP request.</returns>
  protected override string BuildSetupMetadataRequest()
  {
    string uri = this.Session.BaseUrl;

    string request = "";

    #region No Authentication/Basic Authentication
    if (this.AuthenticationMode == AuthenticationType.None)
    {
      // The metadata URL follows the same rule as the video one: an explicit track URL takes
      // priority, or else the control value is joined to BaseUrl with a single "/".
      request = String.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nSession: {2}\r\nUser-Agent: {3}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n",
          (this.Session.MetadataTrackUrl == "" ? uri + (uri.Substring(uri.Length - 1) == "/" ? this.Session.MetadataControl : "/" + this.Session.MetadataControl) : this.Session.MetadataTrackUrl), this.Session.SequenceNumber++, this.Session.SessionId, ClientInfo.UserAgent);
    }
    else
    {
      string authorization = "";

      if (this.AuthenticationMode == AuthenticationType.Basic)
      {
        authorization = "Basic " + AuthenticationHelper.ComputeBasicAuthToken(this.UserName, this.Password);
      }
      else if (this.AuthenticationMode == AuthenticationType.DigestNoneQop)
      {
        authorization = "Digest " + BasicAuthEncoder.EncodeDigest(this.UserName, this.Password, this.Session.AuthChallenge.Realm, this.Session.AuthChallenge.Nonce, "SETUP", this.Session.AuthChallenge.DigestUri, "");
      }
      else if (this.AuthenticationMode == AuthenticationType.DigestAuthQop)
      {
        authorization = "Digest " + BasicAuthEncoder.EncodeDigestQop(this.UserName, this.Password, this.Session.AuthChallenge.Realm, this.Session.AuthChallenge.Nonce,
        int.Parse(this.Session.AuthChallenge.NonceCount), this.Session.AuthChallenge.CNonce, this.Session.AuthChallenge.Qop, "SETUP", this.Session.AuthChallenge.DigestUri, "");
      }

      request = String.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nSession: {2}\r\nUser-Agent: {3}\r\nAuthorization: {4}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n",
          (this.Session.MetadataTrackUrl == "" ? uri + (uri.Substring(uri.Length - 1) == "/" ? this.Session.MetadataControl : "/" + this.Session.MetadataControl) : this.Session.MetadataTrackUrl), this.Session.SequenceNumber++, this.Session.SessionId, ClientInfo.UserAgent, authorization);
    }
    #endregion

    return Base64Encoder.Encode(request);
  }

  /// <summary>
  /// This method is used to check if the SETUP response returned successfully.
  /// </summary>
  /// <param name="response">The response.</param>
  /// <returns></returns>
  protected override bool ParseSetupMetadataResponse(string response)
  {
    string status = StringManipulation.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
    if (status == string.Empty || Convert.ToInt32(status) != (int)HttpStatusCode.OK)
      return false;

    return true;
  }

  /// <summary>
  /// Builds PLAY request.
  /// </summary>
  /// <returns>The PLAY request.</returns>
  protected override string BuildPlayRequest()
  {
    string request = "";

    #region No Authentication/Basic Authentication
    if (this.AuthenticationMode == AuthenticationType.None)
    {
      // "npt=0.000-" asks for playback from time zero with no end point.
      request =
          String.Format("PLAY {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nRange: npt=0.000-\r\nSession: {3}\r\n\r\n",
          this.Session.BaseUrl, this.Session.SequenceNumber++, ClientInfo.UserAgent, this.Session.SessionId);
    }
    else
    {
      string authorization = "";

      if (this.AuthenticationMode == AuthenticationType.Basic)
      {
        authorization = "Basic " + AuthenticationHelper.ComputeBasicAuthToken(this.UserName, this.Password);
      }
      else if (this.AuthenticationMode == AuthenticationType.DigestNoneQop)
      {
        authorization = "Digest " + BasicAuthEncoder.EncodeDigest(this.UserName, this.Password, this.Session.AuthChallenge.Realm, this.Session.AuthChallenge.Nonce, "PLAY", this.Session.AuthChallenge.DigestUri, "");
      }
      else if (this.AuthenticationMode == AuthenticationType.DigestAuthQop)
      {
        authorization = "Digest " + BasicAuthEncoder.EncodeDigestQop(this.UserName, this.Password, this.Session.AuthChallenge.Realm, this.Session.AuthChallenge.Nonce,
        int.Parse(this.Session.AuthChallenge.NonceCount), this.Session.AuthChallenge.CNonce, this.Session.AuthChallenge.Qop, "PLAY", this.Session.AuthChallenge.DigestUri, "");
      }

      request =
          String.Format("PLAY {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nRange: npt=0.000-\r\nAuthorization: {3}\r\nSession: {4}\r\n\r\n",
          this.Session.BaseUrl, this.Session.SequenceNumber++, ClientInfo.UserAgent, authorization, this.Session.SessionId);
    }
    #endregion

    return Base64Encoder.Encode(request);
  }

  /// <summary>
  /// This method is used to check if the PLAY response returned successfully.
  /// </summary>
  /// <param name="response">The response.</param>
  /// <returns></returns>
  protected override bool ParsePlayResponse(string response)
  {
    string status = StringManipulation.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
    if (status == string.Empty || Convert.ToInt32(status) != (int)HttpStatusCode.OK)
      return false;

    return true;
  }

  /// <summary>
  /// Builds TEARDOWN request.
  /// </summary>
  /// <returns>The TEARDOWN request.</returns>
  protected override string BuildTeardownRequest()
  {
    string request = "";

    #region No Authentication/Basic Authentication
    if (this.AuthenticationMode == AuthenticationType.None)
    {
      // TEARDOWN names BaseUrl and the current session so the server ends that session.
      request = String.Format("TEARDOWN {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nSession: {3}\r\n\r\n",
          this.Session.BaseUrl, this.Session.SequenceNumber++, ClientInfo.UserAgent, this.Session.SessionId);
    }
    else
    {
      string authorization = "";

      if (this.AuthenticationMode == AuthenticationType.Basic)
      {
        authorization = "Basic " + AuthenticationHelper.ComputeBasicAuthToken(this.UserName, this.Password);
      }
      else if (this.AuthenticationMode == AuthenticationType.DigestNoneQop)
      {
        authorization = "Digest " + BasicAuthEncoder.EncodeDigest(this.UserName, this.Password, this.Session.AuthChallenge.Realm, this.Session.AuthChallenge.Nonce, "TEARDOWN", this.Session.AuthChallenge.DigestUri, "");
      }
      else if (this.AuthenticationMode == AuthenticationType.DigestAuthQop)
      {
        authorization = "Digest " + BasicAuthEncoder.EncodeDigestQop(this.UserName, this.Password, this.Session.AuthChallenge.Realm, this.Session.AuthChallenge.Nonce,
        int.Parse(this.Session.AuthChallenge.NonceCount), this.Session.AuthChallenge.CNonce, this.Session.AuthChallenge.Qop, "TEARDOWN", this.Session.AuthChallenge.DigestUri, "");
      }

      request = String.Format("TEARDOWN {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nAuthorization: {3}\r\nSession: {4}\r\n\r\n",
          this.Session.BaseUrl, this.Session.SequenceNumber++, ClientInfo.UserAgent, authorization, this.Session.SessionId);
    }
    #endregion

    return Base64Encoder.Encode(request);
  }

  /// <summary>
  /// This method is used to check if the TEARDOWN response returned successfully.
  /// </summary>
  /// <param name="response">The response.</param>
  /// <returns></returns>
  protected override bool ParseTeardownResponse(string response)
  {
    string status = StringManipulation.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
    // Only a 200 reply counts as a successful teardown.
    if (status == string.Empty || Convert.ToInt32(status) != (int)HttpStatusCode.OK)
      return false;

    return true;
  }
    #endregion
}
