/*
 * Runs the RTSP control exchange with a camera over a single TCP connection. Connect opens the
 * socket through SocketFactory using the base class's host and port. SendRequest and
 * ReceiveResponse pass each request and reply through the static RtspClientBase.WriteCommand and
 * ReadCameraReply on that connection's stream, and Stop closes it after the base shutdown. Each
 * Build method formats one request text from the shared session state, taking the next CSeq and
 * adding an Authorization header whose scheme is held in authType. Each Check method reads the
 * reply's status code, and CheckDescribeResponse is where a 401 reply sets authType and the digest
 * challenge.
 */
using System;
using System.Net.Sockets;
using MideDor.DevCon.GarvoLix.Basic.RTP.Core;

/// <summary>
/// Keeps the socket in TcpConnection, which starts null and is null again after a failed Connect
/// and after Stop; the builders and checks below share authType, session and the credentials held
/// by the base class.
/// </summary>
public abstract class TcpRtspClient6 : RtspClientBase
{
    /// <summary>
    /// The TCP Client for the RTSP communication.
    /// </summary>
    protected TcpClient TcpConnection;

    /// <summary>
    /// Passes every argument unchanged to the base constructor; no connection is opened here, so
    /// Connect has to run before SendRequest or ReceiveResponse can do anything but return false or
    /// null.
    /// </summary>
    public TcpRtspClient6(string serverName, string
        userName, RtspStreamType trackViewMode, string groupChannels,
        int serverPort, string hostName, bool
        useOnvifPrefix, bool threadSafe)
        : base(serverName, userName, trackViewMode, groupChannels, serverPort,
        hostName, useOnvifPrefix, threadSafe)
    {

    }

    /// <summary>
    /// Teardown a RTSP connection to the IP camera.
    /// </summary>
    public override bool Stop()
    {
        // The base shutdown runs first, while TcpConnection is still open, and its result is what
        // Stop returns unless closing the socket throws.
        bool result = base.Stop();

        try
        {
            // With no connection, for example when Stop is called twice, the base result is
            // returned without touching the socket.
            if (TcpConnection != null)
            {
                // add timeouts to tcpClient in case to quickly close it as ReceiveTimeout and SendTimeout are both 0.
                TcpConnection.SendTimeout = 1;
                TcpConnection.ReceiveTimeout = 1;

                // Close the connection.
                TcpConnection.Close();
                // Clearing the field lets SendRequest and ReceiveResponse see the closed state and
                // return false or null instead of using a closed client.
                TcpConnection = null;
            }
        }
        catch (System.Exception e)
        {
            // A failure while closing is logged and turns the whole result into false, even if the
            // base shutdown succeeded.
            Logger.LogError2(e, "");
            return false;
        }
        return result;
    }

    /// <summary>
    /// Setup a RTSP connection with the IP camera over a TCP Stream to ensure stability.
    /// </summary>
    protected override bool Connect()
    {
        try
        {
            // An existing client is closed first, so calling Connect again to reconnect never
            // leaves the previous socket open.
            if (TcpConnection != null)
            {
                TcpConnection.Close();
                TcpConnection = null;
            }
            // keepAlive and autoReconnect come from the base class and are handed to the factory;
            // host and port on the next line are the base class's target.
            TcpConnection = SocketFactory.CreateClient(keepAlive, autoReconnect);
            TcpConnection.Connect(host, port);
            return true;
        }
        catch (System.Exception e)
        {
            // On any failure the half-made client is closed and cleared, so once Connect returns,
            // TcpConnection is either a connected client or null.
            if (TcpConnection != null)
            {
                TcpConnection.Close();
                TcpConnection = null;
            }
            // The failure is logged with the full exception text and reported as false rather than
            // rethrown.
            Logger.Log(string.Format("Неудачное установление соединения с камерой.\n{0}", e.ToString()));
            return false;
        }
    }

    protected override bool SendRequest(string command, RtspCommandType commandType)
    {
        try
        {
            // Writes only when a connection exists; WriteCommand gets the command type along with
            // the text, and its result is passed back unchanged.
            if (TcpConnection != null &&
                TcpConnection.GetStream() != null)
                return RtspClientBase.WriteCommand(TcpConnection.GetStream(), command, commandType);

            // Without a connection nothing is sent and the call reports false.
            return false;
        }
        catch (System.Exception e)
        {
            Logger.LogError2(e, "Ошибка при посылке данных камере по протоколу RTSP при установлении соединения.");
            return false;
        }
    }

    protected override string ReceiveResponse(int timeout, RtspCommandType commandType)
    {
        try
        {
            if (TcpConnection != null &&
                TcpConnection.GetStream() != null)
            {
                // Reads the reply using headerTerminator from the base class and the caller's
                // timeout, and returns the text ReadCameraReply produces.
                return RtspClientBase.ReadCameraReply(TcpConnection.GetStream(), headerTerminator, timeout, commandType);

            }

            // Null, not an empty string, marks both a missing connection and a read error, so
            // callers must check for null before parsing.
            return null;
        }
        catch (System.Exception e)
        {
            Logger.LogError2(e, "Ошибка при чтении данных с камеры по протоколу RTSP при установлении соединения.");
            return null;
        }
    }

    #region OptionsRequest

    /// <summary>
    /// Create the options string for the OPTIONS request.
    /// </summary>
    /// <returns>Options string.</returns>
    protected override string BuildOptionsRequest()
    {
        // OPTIONS uses "*" as its request URI, so it needs no stream path, but it still carries a
        // Session header with whatever session.SessionId holds.
        string optionsString = "";
        // The post-increment puts the current counter in CSeq and advances it once per built
        // request: with SequenceNumber at 1 the header reads "CSeq: 1" and the counter becomes 2.
        // Every builder below does the same in each branch.
        if (authType == AuthenticationType.None)
            optionsString = string.Format("OPTIONS * RTSP/1.0\r\nCSeq: {0}\r\nUser-Agent: {1}\r\nSession: {2}\r\n\r\n", session.SequenceNumber++, ClientInfo.UserAgent, session.SessionId);
        else
        {
            // The header value is chosen from authType: Basic uses only the credentials, while the
            // digest form also needs session.Digest, which CheckDescribeResponse fills when it
            // selects DigestWithoutQop; the method name "OPTIONS" is part of the digest input.
            string authenticationString = "";
            if (authType == AuthenticationType.Basic)
                authenticationString = "Basic " + BasicAuthEncoder.EncodeBasic(userName, password);
            else if (authType == AuthenticationType.DigestWithoutQop)
                authenticationString = "Digest " + BasicAuthEncoder.EncodeDigest(userName, password, session.Digest.Realm, session.Digest.Nonce, "OPTIONS", session.Digest.DigestUri, "");
            else if (authType == AuthenticationType.DigestWithQop)
                authenticationString = "";
            optionsString = string.Format("OPTIONS * RTSP/1.0\r\nCSeq: {0}\r\nUser-Agent: {1}\r\nSession: {2}\r\nAuthorization: {3}\r\n\r\n", session.SequenceNumber++, ClientInfo.UserAgent, session.SessionId, authenticationString);
        }
        return optionsString;
    }

    /// <summary>
    /// Check the options response.
    /// </summary>
    /// <param name="response">The response from the IP camera.</param>
    /// <returns>True if the status of options response is 200.</returns>
    protected override bool CheckOptionsResponse(string response)
    {
        // The parser is given "RTSP/1.0" and space delimiters to pull out the status code from a
        // status line such as "RTSP/1.0 200 OK"; an empty result means no such field was found.
        string status = ResponseParser.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        // The || short-circuits, so Convert.ToInt32 runs only on a non-empty value; a non-numeric
        // value makes it throw out of this method. Only 200 counts as success.
        if (status == string.Empty || System.Convert.ToInt32(status) != 200)
        {
            return false;
        }

        return true;
    }

    #endregion OptionsRequest

    #region DescribeRequest

    /// <summary>
    /// Create the describe string for the DESCRIBE request.
    /// </summary>
    /// <returns>Describe string.</returns>
    protected override string BuildDescribeRequest()
    {
        string describeString = "";
        if (authType == AuthenticationType.None)
            describeString = string.Format("DESCRIBE rtsp://{0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nAccept: application/sdp\r\n\r\n", host, path, session.SequenceNumber++, ClientInfo.UserAgent);
        else
        {
            string authenticationString = "";
            if (authType == AuthenticationType.Basic)
                authenticationString = "Basic " + BasicAuthEncoder.EncodeBasic(userName, password);
            else if (authType == AuthenticationType.DigestWithoutQop)
                authenticationString = "Digest " + BasicAuthEncoder.EncodeDigest(userName, password, session.Digest.Realm, session.Digest.Nonce, "DESCRIBE", session.Digest.DigestUri, "");
            else if (authType == AuthenticationType.DigestWithQop)
                authenticationString = "";
            // Only this builder stores the header value in session.Authorization, and the request
            // text then reads it back from there.
            session.Authorization = authenticationString;
            describeString = string.Format("DESCRIBE rtsp://{0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nAuthorization: {4}\r\nAccept: application/sdp\r\n\r\n", host, path, session.SequenceNumber++, ClientInfo.UserAgent, session.Authorization);
        }

        return describeString;
    }

    /// <summary>
    /// Check the describe response for 401 Unauthorized error.
    /// </summary>
    /// <param name="response">The response from the IP camera.</param>
    /// <returns>True if the status of describe response is 200.</returns>
    protected override bool CheckDescribeResponse(string response)
    {
        // A 401 is handled before the 200 test. The reply's text picks the scheme and false is
        // returned, so the request is not treated as accepted, while the next built request
        // already carries the chosen Authorization header.
        string status = ResponseParser.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        if (status != string.Empty && System.Convert.ToInt32(status) == 401)
        {
            // The order of tests settles mixed replies, since Contains is a case-sensitive
            // substring match over the whole reply: Digest without any "qop" text selects
            // DigestWithoutQop even if Basic is also offered, while Digest with qop plus Basic
            // selects Basic. A 401 naming none of these leaves authType unchanged.
            if (response.Contains("Digest") && !response.Contains("qop"))
            {
                authType = AuthenticationType.DigestWithoutQop;
                session.Digest = new DigestChallenge(response, "rtsp://" + host + path);
            }
            else if (response.Contains("Basic"))
                authType = AuthenticationType.Basic;
            else if (response.Contains("Digest") && response.Contains("qop"))
            {
                // authType is set before the throw, so the chosen scheme stays recorded even
                // though the exception ends the check.
                authType = AuthenticationType.DigestWithQop;
                throw new Exception("На камере используется Digest-аутентификация с полем qop.");
            }
            return false;
        }
        // Any status other than 200 or 401, or a missing one, gives false without changing
        // authType.
        if (status == string.Empty || System.Convert.ToInt32(status) != 200)
        {
            return false;
        }

        return true;
    }

    #endregion DescribeRequest

    #region SetupRequest

    /// <summary>
    /// Create the setup string for the SETUP request.
    /// </summary>
    /// <returns>Setup string.</returns>
    protected override string BuildSetupVideoRequest()
    {
        string setupString = "";
        // Video asks for RTP and RTCP interleaved on channels 0 and 1 of this TCP connection, and
        // this SETUP sends no Session header.
        if (authType == AuthenticationType.None)
            setupString = string.Format("SETUP {0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nTransport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n\r\n", session.ContentBase, session.ContentBase.Substring(session.ContentBase.Length - 1) == "/" ? session.VideoControl : "/" + session.VideoControl, session.SequenceNumber++, ClientInfo.UserAgent);

        else
        {
            // Same scheme choice as the other builders, with "SETUP" as the digest method name.
            string authenticationString = "";
            if (authType == AuthenticationType.Basic)
                authenticationString = "Basic " + BasicAuthEncoder.EncodeBasic(userName, password);
            else if (authType == AuthenticationType.DigestWithoutQop)
                authenticationString = "Digest " + BasicAuthEncoder.EncodeDigest(userName, password, session.Digest.Realm, session.Digest.Nonce, "SETUP", session.Digest.DigestUri, "");
            else if (authType == AuthenticationType.DigestWithQop)
                authenticationString = "";
            // Apart from the Authorization header placed before Transport, the request matches the
            // unauthenticated form above.
            setupString = string.Format("SETUP {0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nAuthorization: {4}\r\nTransport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n\r\n", session.ContentBase, session.ContentBase.Substring(session.ContentBase.Length - 1) == "/" ? session.VideoControl : "/" + session.VideoControl, session.SequenceNumber++, ClientInfo.UserAgent, authenticationString);
        }


        return setupString;
    }

    /// <summary>
    /// Check the setup response for 401 Unauthorized error.
    /// </summary>
    /// <param name="response">The response from the IP camera.</param>
    /// <returns>True if the status of setup response is 200.</returns>
    protected override bool CheckSetupVideoResponse(string response)
    {
        // Only a 200 succeeds; unlike the DESCRIBE check, a 401 here gets no special handling and
        // simply yields false.
        string status = ResponseParser.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        if (status == string.Empty || System.Convert.ToInt32(status) != 200)
        {
            return false;
        }

        return true;
    }

    #endregion SetupRequest

    #region SetupRequestTCPInterlaved

    /// <summary>
    /// Create the setup string for the SETUP request.
    /// </summary>
    /// <returns>Setup string.</returns>
    protected override string BuildSetupAudioRequest()
    {
        // Keep in mind the none authentication.
        string setupString = "";
        // Audio uses interleaved channels 2 and 3, keeping its packets apart from video's 0 and 1
        // on the shared connection. Unlike the video SETUP it sends a Session header, so
        // session.SessionId must already hold the session identifier.
        if (authType == AuthenticationType.None)
        {
            setupString = string.Format("SETUP {0}{1} RTSP/1.0\r\nCSeq: {2}\r\nSession: {3}\r\nUser-Agent: {4}\r\nTransport: RTP/AVP/TCP;unicast;interleaved=2-3\r\n\r\n", session.ContentBase, session.ContentBase.Substring(session.ContentBase.Length - 1) == "/" ? session.AudioControl : "/" + session.AudioControl, session.SequenceNumber++, session.SessionId, ClientInfo.UserAgent);
        }
        // But if there is some authentication, we must build the authentication string.
        else
        {
            // BASIC
            string authenticationString = "";
            if (authType == AuthenticationType.Basic)
                authenticationString = "Basic " + BasicAuthEncoder.EncodeBasic(userName, password);

            // DIGEST WITHOUT QOP
            else if (authType == AuthenticationType.DigestWithoutQop)
                authenticationString = "Digest " + BasicAuthEncoder.EncodeDigest(userName, password, session.Digest.Realm, session.Digest.Nonce, "SETUP", session.Digest.DigestUri, "");

            // DIGEST WITH QOP
            else if (authType == AuthenticationType.DigestWithQop)
                authenticationString = "";

            // The same single-slash rule as the video SETUP is applied to AudioControl, with the
            // Authorization header placed after User-Agent.
            setupString = string.Format("SETUP {0}{1} RTSP/1.0\r\nCSeq: {2}\r\nSession: {3}\r\nUser-Agent: {4}\r\nAuthorization: {5}\r\nTransport: RTP/AVP/TCP;unicast;interleaved=2-3\r\n\r\n", session.ContentBase, session.ContentBase.Substring(session.ContentBase.Length - 1) == "/" ? session.AudioControl : "/" + session.AudioControl, session.SequenceNumber++, session.SessionId, ClientInfo.UserAgent, authenticationString);
        }
        return setupString;
    }

    /// <summary>
    /// Check the setup response for 401 Unauthorized error.
    /// </summary>
    /// <param name="response">The response from the IP camera.</param>
    /// <returns>True if the status of setup response is 200.</returns>
    protected override bool CheckSetupAudioResponse(string response)
    {
        // Only a 200 status makes the audio setup succeed; an empty or other status gives false.
        string status = ResponseParser.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        if (status == string.Empty || System.Convert.ToInt32(status) != 200)
        {
            return false;
        }

        return true;
    }

    #endregion SetupRequestTCPInterlaved

    #region PlayRequest

    /// <summary>
    /// Create the play string for the PLAY request.
    /// </summary>
    /// <returns>Play string.</returns>
    protected override string BuildPlayRequest()
    {
        // The request URI is ContentBase itself rather than a track path. Without authentication,
        // Range npt=0.000- asks for playback from the start with no end point; the authenticated
        // form sends no Range header.
        string playString = "";
        if (authType == AuthenticationType.None)
            playString = string.Format("PLAY {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nSession: {3}\r\nRange: npt=0.000-\r\n\r\n", session.ContentBase, session.SequenceNumber++, ClientInfo.UserAgent, session.SessionId);
        else
        {
            string authenticationString = "";
            if (authType == AuthenticationType.Basic)
                authenticationString = "Basic " + BasicAuthEncoder.EncodeBasic(userName, password);
            else if (authType == AuthenticationType.DigestWithoutQop)
                authenticationString = "Digest " + BasicAuthEncoder.EncodeDigest(userName, password, session.Digest.Realm, session.Digest.Nonce, "PLAY", session.Digest.DigestUri, "");
            else if (authType == AuthenticationType.DigestWithQop)
                authenticationString = "";
            // Here Authorization precedes Session, and the Session header is what ties this PLAY
            // to the streams set up before.
            playString = string.Format("PLAY {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nAuthorization: {3}\r\nSession: {4}\r\n\r\n", session.ContentBase, session.SequenceNumber++, ClientInfo.UserAgent, authenticationString, session.SessionId);
        }
        return playString;
    }

    /// <summary>
    /// Check the Play response for 401 Unauthorized error.
    /// </summary>
    /// <param name="response">The response from the IP camera.</param>
    /// <returns>True if the status of Play response is 200.</returns>
    protected override bool CheckPlayResponse(string response)
    {
        // Only a 200 status counts as playback started; anything else, including an empty status,
        // gives false.
        string status = ResponseParser.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        if (status == string.Empty || System.Convert.ToInt32(status) != 200)
        {
            return false;
        }

        return true;
    }

    #endregion PlayRequest

    #region TearDownRequest

    /// <summary>
    /// Create the TearDown string.
    /// </summary>
    /// <returns>TearDown string.</returns>
    protected override string BuildTeardownRequest()
    {
        string tearDownString = "";
        // TEARDOWN targets ContentBase with the Session header, built like PLAY but without Range;
        // it also takes a CSeq, so building it advances the counter even if it is never sent.
        if (authType == AuthenticationType.None)
            tearDownString = string.Format("TEARDOWN {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nSession: {3}\r\n\r\n", session.ContentBase, session.SequenceNumber++, ClientInfo.UserAgent, session.SessionId);
        else
        {
            string authenticationString = "";
            if (authType == AuthenticationType.Basic)
                authenticationString = "Basic " + BasicAuthEncoder.EncodeBasic(userName, password);
            else if (authType == AuthenticationType.DigestWithoutQop)
                authenticationString = "Digest " + BasicAuthEncoder.EncodeDigest(userName, password, session.Digest.Realm, session.Digest.Nonce, "TEARDOWN", session.Digest.DigestUri, "");
            else if (authType == AuthenticationType.DigestWithQop)
                authenticationString = "";
            tearDownString = string.Format("TEARDOWN {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nAuthorization: {3}\r\nSession: {4}\r\n\r\n", session.ContentBase, session.SequenceNumber++, ClientInfo.UserAgent, authenticationString, session.SessionId);
        }
        return tearDownString;
    }

    /// <summary>
    /// Check the TearDown response for 401 Unauthorized error.
    /// </summary>
    /// <param name="response">The response from the IP camera.</param>
    /// <returns>True if the status of TearDown response is 200.</returns>
    protected override bool CheckTeardownResponse(string response)
    {
        // A non-200 or missing teardown status gives false; nothing here changes authType or the
        // session.
        string status = ResponseParser.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        if (status == string.Empty || System.Convert.ToInt32(status) != 200)
        {
            return false;
        }

        return true;
    }

    #endregion TearDownRequest
}
