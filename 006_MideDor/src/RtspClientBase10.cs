/*
 * Carries out the RTSP exchanges over a single TCP connection. OpenConnection creates and connects
 * the socket, SendRequest and ReceiveResponse move text through its stream, each Build method
 * formats one request, and each Process method accepts only a 200 status. Every request shares
 * TcpConnection, takes its CSeq from RetryCount, which each Build call increments, and sends an
 * Authorization value made from Host and Path. Audio SETUP, PLAY and TEARDOWN send the SessionId
 * parsed from the video SETUP reply, so video SETUP must come before them.
 */
using System;
using System.Net.Sockets;
using System.Net;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;

public abstract class RtspClientBase10 : RtspClientBase7
{
    /// <summary>
    /// Shared by every request and by the RTP reader in LilinViewStream; null whenever no
    /// connection is open.
    /// </summary>
    protected TcpClient TcpConnection;

    public RtspClientBase10(string ip, string userName, RtspStreamType streamType, string adress, int port, string session, bool isAudio, bool isVideo)
        : base(ip, userName, streamType, adress, port, session, isAudio, isVideo)
    {

    }

    public override bool StopSession()
    {
        // The base stop runs before the socket closes; its result is returned unless closing
        // throws, in which case false is returned.
        bool result = base.StopSession();

        try
        {
            if (TcpConnection != null)
            {
                TcpConnection.SendTimeout = 1;
                TcpConnection.ReceiveTimeout = 1;
                TcpConnection.Close();
                // Clearing the field lets a later OpenConnection or StopSession see that no
                // connection is open.
                TcpConnection = null;
            }
        }
        catch (Exception err) 
        {
            Logger.LogError2(err, "");
            return false;
        }

        return result;
    }

    protected override bool OpenConnection()
    {
        try
        {
            // Any earlier connection is closed first, so a reconnect replaces it instead of
            // leaving it open.
            if (TcpConnection != null)
            {
                TcpConnection.Close();
                TcpConnection = null;
            }

            // The client is built from IsInterleaved and KeepAlive and connected to the host held
            // in UserName on Port.
            TcpConnection = SocketFactory.CreateClient(base.IsInterleaved, base.KeepAlive);
            TcpConnection.Connect(base.UserName, base.Port);

            base.Context2.PendingHeader = string.Format("rtsp://{0}:{1}{2}", base.UserName, base.Port, base.Password);

            return true;
        }
        catch (Exception ex)
        {
            // A failed connect leaves no half-open client behind; the error is logged and false
            // returned.
            if (TcpConnection != null)
            {
                TcpConnection.Close();
                TcpConnection = null;
            }

            Logger.Log(string.Format("Неудачное установление соединения с камерой.\n{0}", ex.ToString()));
            return false;
        }
    }

    protected override bool SendRequest(string sender, RtspCommandType rtsp)
    {
        try
        {
            // GetStream throws InvalidOperationException on an unconnected client; that and any
            // send failure are caught, logged and turned into false.
            if ((this.TcpConnection != null) && (this.TcpConnection.GetStream() != null))
            {
                return SendCommand(this.TcpConnection.GetStream(), sender, rtsp);
            }
            else
            {
                return false;
            }
        }
        catch (Exception ex)
        {
            Logger.LogError2(ex, "Ошибка при посылке данных камере по протоколу RTSP при установлении соединения.");
            return false;
        }
    }

    protected override string ReceiveResponse(int receiveTimes, RtspCommandType rtspCommandType)
    {
        try
        {
            if ((this.TcpConnection != null) && (this.TcpConnection.GetStream() != null))
            {
                // Reading is handed to ReadResponse with HeaderTerminator and the caller's
                // receiveTimes; null means no connection or a read error.
                return ReadResponse(this.TcpConnection.GetStream(), this.HeaderTerminator, receiveTimes, rtspCommandType);
            }
            else
            {
                return null;
            }
        }
        catch (Exception ex)
        {
            Logger.LogError2(ex, "Ошибка при чтении данных с камеры по протоколу RTSP при установлении соединения.");
            return null;
        }
    }

    protected override string BuildDescribeRequest()
    {
        // RetryCount++ sends the current value and leaves one more for the next request; e.g. 1
        // for DESCRIBE, then 2 for the video SETUP.
        string sendString = string.Format("DESCRIBE {0} RTSP/1.0\r\n"
                        + "CSeq: {1}\r\n"
                        + "User-Agent: {2}\r\n"
                        + "Authorization: Basic {3}\r\n"
                        + "Accept: application/sdp\r\n\r\n",
                        base.Context2.PendingHeader,
                        base.RetryCount++,
                        ClientInfo.UserAgent,
                        AuthEncoder.Encode(string.Format("{0}:{1}", base.Host, base.Path)));

        return sendString;
    }

    protected override bool ProcessDescribeResponse(string response)
    {
        // The status is the field after "RTSP/1.0" between spaces, e.g. "RTSP/1.0 200 OK" gives
        // "200"; an empty field or any other code fails, and non-numeric text makes
        // Convert.ToInt32 throw FormatException, which is not caught here.
        var serverResult = StringParser.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        if ((serverResult == string.Empty) || (Convert.ToInt32(serverResult) != 200))
        {
            return false;
        }
        return true;
    }


    protected override string BuildSetupVideoRequest()
    {
        string setup = string.Format("SETUP {0}/{4} RTSP/1.0\r\n"
                            + "CSeq: {1}\r\n"
                            + "User-Agent: {2}\r\n"
                            + "Authorization: Basic {3}\r\n"
                            + "Transport: RTP/AVP/TCP;unicast\r\n\r\n",
                            base.Context2.PendingHeader,
                            base.RetryCount++,
                            ClientInfo.UserAgent,
                            AuthEncoder.Encode(string.Format("{0}:{1}", base.Host, base.Path)),
                            base.Context2.VideoTrackId);

        return setup;
    }

    protected override bool ProcessSetupVideoResponse( string response)
    {
        var serverResult = StringParser.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        if ((serverResult == string.Empty) || (Convert.ToInt32(serverResult) != 200))
        {
            return false;
        }
        return true;
    }
    
    protected override string BuildSetupAudioRequest()
    {
        // The audio URL is built from UserName, Port and Password minus any query, not from
        // PendingHeader; e.g. Password "/ch1?a=1" gives suffix "/ch1", and without "?" the whole
        // Password is used.
        int indexSlash = base.Password.IndexOf("?");
        string suffix = string.Empty;
        if (indexSlash == -1)
        {
            suffix = base.Password;
        }
        else
        {
            suffix = base.Password.Substring(0, indexSlash);
        }

        
        // Placeholders are numbered out of header order; the Session header needs the SessionId
        // from the video SETUP reply.
        string setup = string.Format("SETUP rtsp://{1}{2}/{5} RTSP/1.0\r\n"
                                    + "CSeq: {3}\r\n"
                                    + "Session: {6}\r\n"
                                    + "User-Agent: {0}\r\n"
                                    + "Authorization: Basic {4}\r\n"
                                    + "Transport: RTP/AVP/TCP;unicast\r\n\r\n",
                                    ClientInfo.UserAgent,               //0
                                    string.Format("{0}:{1}", base.UserName, base.Port), //1
                                    suffix,                             //2
                                    base.RetryCount++,                  //3
                                    AuthEncoder.Encode(string.Format("{0}:{1}", base.Host, base.Path)),           //4
                                    base.Context2.AudioTrackId,         //5
                                    base.Context2.SessionId);           //6

        return setup;
    }

    protected override bool ProcessSetupAudioResponse(string response)
    {
        var serverResult = StringParser.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        if ((serverResult == string.Empty) || (Convert.ToInt32(serverResult) != 200))
        {
            return false;
        }
        return true;
    }

    protected override string BuildPlayRequest()
    {
       // PLAY targets the base URL in PendingHeader rather than a track, and needs SessionId
       // already set.
       string play = string.Format("PLAY {0} RTSP/1.0\r\n"
                        + "CSeq: {1}\r\n"
                        + "User-Agent: {2}\r\n"
                        + "Authorization: Basic {3}\r\n"
                        + "Session: {4}\r\n\r\n",
                        base.Context2.PendingHeader,
                        base.RetryCount++,
                        ClientInfo.UserAgent,
                        AuthEncoder.Encode(string.Format("{0}:{1}", base.Host, base.Path)),
                        base.Context2.SessionId);

        return play;
    }

    protected override bool ProcessPlayResponse( string response)
    {
        var serverResult = StringParser.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        if ((serverResult == string.Empty) || (Convert.ToInt32(serverResult) != 200))
        {
            return false;
        }
        return true;
    }

    protected override string BuildTeardownRequest()
    {
        // TEARDOWN uses the same URL and session as PLAY.
        string teardown = string.Format("TEARDOWN {0} RTSP/1.0\r\n"
                                        + "CSeq: {1}\r\n"
                                        + "User-Agent: {2}\r\n"
                                        + "Authorization: Basic {3}\r\n"
                                        + "Session: {4}\r\n\r\n",
                                        base.Context2.PendingHeader,
                                        base.RetryCount++,
                                        ClientInfo.UserAgent,
                                        AuthEncoder.Encode(string.Format("{0}:{1}", base.Host, base.Path)),
                                        base.Context2.SessionId);

        return teardown;
    }

    protected override bool ProcessTeardownResponse( string response)
    {
        var serverResult = StringParser.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        if ((serverResult == string.Empty) || (Convert.ToInt32(serverResult) != 200))
        {
            return false;
        }
        return true;
    }
}
