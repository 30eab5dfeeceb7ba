/*
 * Runs an RTSP exchange with a camera over one TcpClient. Connect opens the socket and sets
 * StreamState2.ContentBase. Each Build*Request method formats the text of one request; SendRequest
 * writes it to the socket's stream, ReceiveResponse reads the reply back, and the matching
 * Validate*Response method accepts only status 200. Every builder post-increments SequenceNumber,
 * so each built request takes the next CSeq value. The class is abstract: the derived clients in
 * this program assign StreamState2 and implement StartReceiving.
 */
using System;
using System.Net.Sockets;

using MideDor.DevCon.Ganz.Basic.RTP.Core;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;

public abstract class GanzRtspTcpSession : RtspSessionBase6
{
    /// <summary>
    /// The one socket used both for RTSP requests and for the interleaved media that derived
    /// clients read; it is null while no connection is open and is replaced on each Connect.
    /// </summary>
    protected TcpClient tcpClient;

    public GanzRtspTcpSession(
        string userName, 
        string password, 
        RtspStreamType streamType, 
        string host, 
        int port, 
        string path,
        bool useTcp,
        bool keepAlive)
        :base(userName, password, streamType, host, port, path, useTcp, keepAlive) { }

    /// <summary>
    /// Runs the base stop first, then closes and drops the socket. An exception while closing is
    /// logged and returns false; otherwise the base result is returned, so a base failure still
    /// yields false even when closing succeeds.
    /// </summary>
    public override bool StopSession()
    {
        bool rc = base.StopSession();
        try
        {
            if (tcpClient != null)
            {
                tcpClient.Close();
                tcpClient = null;
            }
        }
        catch (Exception error)
        {
            Logger.LogError2(error, "");
            return false;
        }

        return rc;
    }

    protected override bool Connect()
    {
        try
        {
            // Closing any earlier socket first lets Connect be called again to reconnect without
            // leaving the old connection open.
            if (tcpClient != null)
            {
                tcpClient.Close();
                tcpClient = null;
            }

            tcpClient = SocketFactory.CreateClient(UseTcpTransport, KeepAlive);
            // The connect target is taken from Password and _rtspTimeoutMs.
            // ContentBase below is built from the same two values, so the request URL always names
            // the host that was actually connected.
            tcpClient.Connect(Password, _rtspTimeoutMs);
            // This overwrites the ContentBase set by the derived constructor. Credentials is
            // appended straight after the port with no separator added, so it needs its own
            // leading slash to form a valid URL.
            StreamState2.ContentBase = string.Format("rtsp://{0}:{1}{2}",
                Password,
                _rtspTimeoutMs,
                Credentials);

            return true;
        }
        catch (Exception r)
        {
            // On failure the half-made socket is closed and nulled, so later SendRequest and
            // ReceiveResponse calls see no connection and return false or null instead of using
            // it.
            if (tcpClient != null)
            {
                tcpClient.Close();
                tcpClient = null;
            }

            Logger.Log(string.Format("Неудачное установление соединения с камерой.\n{0}", r.ToString()));
            
            return false;
        }
    }

    protected override bool SendRequest(
        string request,
        RtspCommandType commandType)
    {
        try
        {
            // A missing socket is reported as false rather than as an exception.
            // TcpClient.GetStream throws when the socket is not connected, and that lands in the
            // catch below, which also turns it into false.
            if (
                tcpClient != null &&
                tcpClient.GetStream() != null)
            {
                return RtspSessionBase6
                    .WriteRequest(
                    tcpClient.GetStream(),
                    request,
                    commandType);
            }

            return false;
        }
        catch(Exception x)
        {
            Logger.LogError2(x, 
                "Ошибка при посылке данных камере по протоколу RTSP при установлении соединения.");
            return false;
        }
    }

    protected override string ReceiveResponse(
        int timeout,
        RtspCommandType commandType)
    {
        try
        {
            // Returns the raw reply read up to HeaderTerminator within the given timeout. Null
            // means either no connection or a read error, and callers must handle it before
            // validating.
            if (
                tcpClient != null &&
                tcpClient.GetStream() != null)
            {
                return RtspSessionBase6
                    .ReadRtspResponse(
                    tcpClient.GetStream(),
                    HeaderTerminator,
                    timeout,
                    commandType);
            }

            return null;
        }
        catch(Exception x)
        {
            Logger.LogError2(x,
                "Ошибка при чтении данных с камеры по протоколу RTSP при установлении соединения.");

            return null;
        }
    }


    /// <summary>
    /// The Basic credential here, and in every other request, is the Base64 of ServerAddress, a
    /// colon and ResourcePath.
    /// </summary>
    protected override string BuildDescribeRequest()
    {
        // SequenceNumber++ uses the current value as CSeq and then advances it, so building a
        // request uses up a number even if that request is never sent.
        string describeCommand = string.Format(
            "DESCRIBE {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nAuthorization: Basic {3}\r\nAccept: application/sdp\r\n\r\n",
            StreamState2.ContentBase,
            SequenceNumber++,
            ClientInfo.UserAgent,
            BitConverterHelper.ToBase64Ascii(string.Format("{0}:{1}",
                ServerAddress, ResourcePath)));

        return describeCommand;
    }

    protected override bool ValidateDescribeResponse(string response)
    {
        // The value found after "RTSP/1.0", cut at spaces, is compared as a number with 200.
        string result = 
            ResponseParser
            .GetFieldValue(response,
            "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });

        // Any other status, such as 401, fails the step. A null value converts to 0 and fails as
        // well, but a non-numeric value makes Convert.ToInt32 throw FormatException instead of
        // returning false.
        if (result == string.Empty || Convert.ToInt32(result) != 200)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// The track URL is ContentBase, a slash and VideoTrackId. It asks for RTP/AVP/TCP unicast
    /// transport and carries no Session header.
    /// </summary>
    protected override string BuildSetupVideoRequest()
    {
        string setupCommand = string.Format(
	        "SETUP {0}/{4} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nAuthorization: Basic {3}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n",
            StreamState2.ContentBase,
            SequenceNumber++,
            ClientInfo.UserAgent,
            BitConverterHelper.ToBase64Ascii(string.Format("{0}:{1}",
                ServerAddress, ResourcePath)),
            StreamState2.VideoTrackId);

        return setupCommand;
    }

    protected override bool ValidateSetupVideoResponse(string response)
    {
        string result =
            ResponseParser
            .GetFieldValue(response,
            "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });

        if (result == string.Empty || Convert.ToInt32(result) != 200)
        {
            return false;
        }

        return true;
    }


    protected override string BuildSetupAudioRequest() 
    {
        // Keeps the path only up to its first question mark, so a query string cannot end up
        // between the path and the track id. For example, "/live?ch=1" becomes "/live", and a path
        // with no "?" is used whole.
        int i = Credentials.IndexOf("?");
        string sTrack = string.Empty;

        if(i == -1)
        {
            sTrack = Credentials;

        }else
        {
            sTrack = Credentials.Substring(0, i);
        }

        // Unlike the other requests, this URL is built from Password, the port and the trimmed path
        // rather than from ContentBase, and it carries the session id taken from the video SETUP reply.
        string setupCommand = string.Format(
            "SETUP rtsp://{0}:{7}{1}/{2} RTSP/1.0\r\nCSeq: {3}\r\nSession: {4}\r\nUser-Agent: {5}\r\nAuthorization: Basic {6}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n",
            Password,
            sTrack,
            StreamState2.AudioTrackId,
            SequenceNumber++,
            StreamState2.SessionId,
            ClientInfo.UserAgent,
            BitConverterHelper.ToBase64Ascii(string.Format("{0}:{1}",
                ServerAddress, ResourcePath)),
            _rtspTimeoutMs);

        return setupCommand;
    }

    /// <summary>
    /// A 200 status is all that is checked here; the derived overrides add parsing of the second
    /// transport.
    /// </summary>
    protected override bool ValidateSetupAudioResponse(string response)
    {
        string result =
            ResponseParser
            .GetFieldValue(response,
            "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });

        if (result == string.Empty || Convert.ToInt32(result) != 200)
        {
            return false;
        }

        return true;
    }


    /// <summary>
    /// PLAY targets the whole ContentBase rather than a track URL, and it needs
    /// StreamState2.SessionId to hold the session from the SETUP step.
    /// </summary>
    protected override string BuildPlayRequest()
    {
        string playCommand = string.Format(
            "PLAY {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nAuthorization: Basic {3}\r\nSession: {4}\r\n\r\n",
            StreamState2.ContentBase,
            SequenceNumber++,
            ClientInfo.UserAgent,
            BitConverterHelper.ToBase64Ascii(string.Format("{0}:{1}",
                ServerAddress, ResourcePath)),
            StreamState2.SessionId
            );

        return playCommand;
    }

    protected override bool ValidatePlayResponse(string response)
    {
        string result =
            ResponseParser
            .GetFieldValue(response,
            "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });

        if (result == string.Empty || Convert.ToInt32(result) != 200)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Built the same way as PLAY. StopSession in this class does not send it; it only closes the
    /// socket after the base stop.
    /// </summary>
    protected override string BuildTeardownRequest()
    {
        string teardownCommand = string.Format(
            "TEARDOWN {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nAuthorization: Basic {3}\r\nSession: {4}\r\n\r\n",
            StreamState2.ContentBase,
            SequenceNumber++,
            ClientInfo.UserAgent,
            BitConverterHelper.ToBase64Ascii(string.Format("{0}:{1}",
                ServerAddress, ResourcePath)),
            StreamState2.SessionId);

        return teardownCommand;
    }

    protected override bool ValidateTeardownResponse(string response)
    {
        string result =
            ResponseParser
            .GetFieldValue(response,
            "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });

        if (result == string.Empty || Convert.ToInt32(result) != 200)
        {
            return false;
        }

        return true;
    }

}
