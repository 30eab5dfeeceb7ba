/*
 * Runs the RTSP control exchange over a single TcpClient for its subclasses. IsConnected opens a
 * fresh connection. The Build methods format DESCRIBE, SETUP for video and audio, PLAY and
 * TEARDOWN from StreamState and the shared CSeq counter. SendRequest and ReceiveResponse move that
 * text over the connection's stream, and every Parse method here accepts a reply only when its
 * status code is 200. Subclasses extend the Parse methods to fill StreamState, then read media
 * from the same RtspConnection, which Stop closes.
 */
using System;
using System.IO;
using System.Net.Sockets;
using MideDor.DevCon.Vivotek.Basic.RTP.Core;
// The Vivotek RTP utilities (namespace nowhere) are the built helpers of that work: NetUtils.GetFieldValue =
// TextParser.GetFieldValue, StrUtils.EncodeToBase64 = BitConverterHelper.ToBase64Ascii (as the built tunnel client
// RtspTunnelClientBase on the same RtspClientBase13); _Port = the base's Port.
using NetUtils = TextParser;
using System.Net.NetworkInformation;
using Gardalor.Config;

public abstract class TcpRtspSourceBase: RtspClientBase13
{
    /// <summary>
    /// Shared with subclasses, which read interleaved media from its stream after PLAY; null when
    /// not connected and after Stop.
    /// </summary>
    protected TcpClient RtspConnection;

    public TcpRtspSourceBase(string username, string password, RtspStreamType aRtspStreamType, string aIP, int aPort, string aStreamID, Boolean aIsVideo,
        Boolean aIsPrimary)
        : base(username, password, aRtspStreamType, aIP, aPort, aStreamID, aIsVideo, aIsPrimary)
    {
    }

    public override bool Stop()
    {
        // The base shutdown runs first, while the connection is still open; its result is returned
        // unless closing the socket throws.
        bool bRet = base.Stop();
        try
        {
            if (RtspConnection != null)
            {
                RtspConnection.SendTimeout = 1;
                RtspConnection.ReceiveTimeout = 1;
                RtspConnection.Close();
                // Clearing the field after Close lets a later Stop or IsConnected skip the old
                // client.
                RtspConnection = null;
            }
        }
        catch (System.Exception e)
        {
            Logger.LogError2(e, "");
            // A failed close reports false even if base.Stop succeeded, and the field stays set.
            return false;
        }
        return (bRet);
    }

    protected override Boolean IsConnected()
    {
        try
        {
            // Any earlier client is closed first, so reconnecting never leaves two sockets open
            // from this object.
            if (RtspConnection != null)
            {
                RtspConnection.Close(); 
                RtspConnection = null;
            }
            RtspConnection = SocketFactory.CreateClient(UseTcp, IsMulticast);
            RtspConnection.Connect(Username, Port);
            // ControlUrl is rebuilt only after Connect succeeds, replacing the value the subclass
            // constructor set.
            StreamState.ControlUrl = String.Format("rtsp://{0}:{1}{2}", Username, Port, Password);
            return true;
        }
        catch (System.Exception e)
        {
            // On failure the half-made client is closed and cleared, so SendRequest and
            // ReceiveResponse see null and fail at once.
            if (RtspConnection != null)
            {
                RtspConnection.Close();
                RtspConnection = null;
            }
            Logger.Log(string.Format("Неудачное установление соединения с камерой.\n{0}", e.ToString()));
            return false;
        }
    }

    protected override bool SendRequest(string strData, RtspCommandType ACommandType)
    {
        try
        {
            // Without a connection the request is reported as not sent instead of throwing; any
            // exception is logged and also becomes false.
            if (RtspConnection != null && RtspConnection.GetStream() != null)
            {
                return RtspClientBase13.SendCommand(RtspConnection.GetStream(), strData, ACommandType);
            }
            else
                return false;
        }
        catch (System.Exception e)
        {
            Logger.LogError2(e, "Ошибка при посылке данных камере по протоколу RTSP при установлении соединения.");
            return false;
        }
    }

    protected override string ReceiveResponse(int aAttemptArg, RtspCommandType ACommandType)
    {
        try
        {
            if (RtspConnection != null && RtspConnection.GetStream() != null)
            {
                // HeaderTerminator and the attempt count are passed through unchanged; a missing
                // connection or any exception yields null instead of a reply.
                return RtspClientBase13.ReadResponse(RtspConnection.GetStream(), HeaderTerminator, aAttemptArg, ACommandType);
            }
            else
                return null;
        }
        catch (System.Exception e)
        {
            Logger.LogError2(e, "Ошибка при чтении данных с камеры по протоколу RTSP при установлении соединения.");
            return null;
        }
    }      

    protected override string BuildDescribeRequest()
    {
        // CSeq++ puts the current value in the request and then advances it. With CSeq at 1,
        // DESCRIBE carries 1 and the next built request carries 2, even if a request is never
        // sent.
        String strRequest = String.Format("DESCRIBE {0} RTSP/1.0\r\nCSeq: {1}\r\nAccept: application/sdp\r\nUser-Agent: {2}\r\nBandwidth: 512000\r\nAccept-Language: en-GB\r\n\r\n",
            StreamState.ControlUrl, CSeq++, "RTPExPlayer");
        return strRequest;
    }

    protected override Boolean ParseDescribeResponse(String  aAnswer)
    {
        // The text taken after "RTSP/1.0" is compared with 200 as the status code. An empty result
        // or any other code fails the step, and a non-numeric one makes Convert.ToInt32 throw
        // instead of returning false.
        String strAnswerCode = NetUtils.GetFieldValue(aAnswer, "RTSP/1.0", new char[] { ' '}, new char[] { ' ' });

        if (strAnswerCode == String.Empty || Convert.ToInt32(strAnswerCode) != 200)
            return false;

        return true;
    }

    protected override String BuildSetupVideoRequest()
    {
        String strRequest = null;
            // The arguments are used out of order: the URL is ControlUrl, "/", then VideoTrackId.
            // The Transport header asks for RTP interleaved on this TCP connection.
            strRequest = String.Format("SETUP {0}/{2} RTSP/1.0\r\nCSeq: {1}\r\nTransport: RTP/AVP/TCP;unicast\r\nAccept-Language: en-GB\r\n\r\n",
                StreamState.ControlUrl, CSeq++, StreamState.VideoTrackId);
        
        return strRequest;
    }

    protected override Boolean ParseSetupVideoResponse(String aAnswer)
    {
        String strAnswerCode = NetUtils.GetFieldValue(aAnswer, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });

        if (strAnswerCode == String.Empty || Convert.ToInt32(strAnswerCode) != 200)
            return false;

        return true;
    }

    protected override String BuildSetupAudioRequest()
    {
        // Only the part before the first "?" is kept, so "/live?x=1" becomes "/live"; with no "?"
        // the value is used whole.
        int nQS1Idx = Password.IndexOf("?");
        string strQS1URI = String.Empty;
        if (nQS1Idx == -1)
        {
            strQS1URI = Password;
        }
        else
        {
            strQS1URI = Password.Substring(0, nQS1Idx);
        }
        // Unlike the video SETUP, this request carries Session and Authorization headers and
        // builds its URL from separate parts instead of ControlUrl.
        String strRequest = String.Format("SETUP rtsp://{0}{1}/{2} RTSP/1.0\r\nCSeq: {3}\r\nSession: {4}\r\nUser-Agent: {5}\r\nAuthorization: Basic {6}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n",
                Username, //0
                strQS1URI, //1
                StreamState.AudioTrackId, //2
                CSeq++, //3
                StreamState.SessionId, //4
                "RTPExPlayer", //5
                BitConverterHelper.ToBase64Ascii(String.Format("{0}:{1}", Host, Path)) //6
            );

        return strRequest;
    }

    protected override Boolean ParseSetupAudioResponse(String aAnswer)
    {
        String strAnswerCode = NetUtils.GetFieldValue(aAnswer, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });

        if (strAnswerCode == String.Empty || Convert.ToInt32(strAnswerCode) != 200)
            return false;

        return true;
    }

    protected override String BuildPlayRequest()
    {
        // The session id and an 80 timeout share one header, and Scale: 1 asks for normal playback
        // speed.
        String strRequest = String.Format("PLAY {0} RTSP/1.0\r\nSession:{2};timeout=80\r\nScale: 1\r\nCSeq: {1}\r\n\r\n",
            StreamState.ControlUrl, CSeq++, StreamState.SessionId);
        return strRequest;
    }

    protected override Boolean ParsePlayResponse(String aAnswer)
    {
        String strAnswerCode = NetUtils.GetFieldValue(aAnswer, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });

        if (strAnswerCode == String.Empty || Convert.ToInt32(strAnswerCode) != 200)
            return false;

        return true;
    }

    protected override String BuildTeardownRequest()
    {
        // Carries the session id so the server can end that session; CSeq advances here as in
        // every Build method.
        String strRequest = String.Format("TEARDOWN {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nAuthorization: Basic {3}\r\nSession: {4}\r\n\r\n",
            StreamState.ControlUrl, CSeq++, "RTPExPlayer", BitConverterHelper.ToBase64Ascii(String.Format("{0}:{1}", Host, Path)), StreamState.SessionId);
        return strRequest;
    }

    protected override Boolean ParseTeardownResponse(String aAnswer)
    {
        // Same 200-only status rule as the other replies.
        String strAnswerCode = NetUtils.GetFieldValue(aAnswer, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });

        if (strAnswerCode == String.Empty || Convert.ToInt32(strAnswerCode) != 200)
            return false;

        return true;
    }
}
