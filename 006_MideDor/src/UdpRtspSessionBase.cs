/*
 * Base for RTSP sessions that receive media over UDP instead of interleaved TCP. Its two SETUP
 * builders each open a UdpClient toward the camera, record that socket's local port and the next
 * port as RTP/RTCP client ports in SessionInfo, and put them in the Transport header. The first
 * SETUP uses the video track and the second uses the audio track. Disconnect tears down the base
 * session and then the per-stream worker threads and sockets that derived classes fill in.
 */
using MideDor.DevCon.CNB.Basic.RTP.Core;
using System;
using System.Net;
using System.Net.Sockets;

public abstract class UdpRtspSessionBase : TcpRtspClient
{
    /// <summary>
    /// Hold the UDP sockets and worker threads. Disconnect stops and nulls them so that a repeated
    /// call skips them.
    /// </summary>
    protected UdpClient VideoUdpClient;
    protected UdpClient AudioUdpClient;
    protected ThreadHelper VideoChannel;
    protected ThreadHelper AudioChannel;

    public UdpRtspSessionBase(string contract, string username, RtspStreamType rtspStreamType, string RTSPHostname, int RTSPPort, string RTSPUrl, bool RTSPSlash, bool onlyActiveSegments) : base(contract, username, rtspStreamType, RTSPHostname, RTSPPort, RTSPUrl, RTSPSlash, onlyActiveSegments)
    {
        VideoChannel = null;
        AudioChannel = null;
    }

    /// <summary>
    /// Disconnects the base first, then stops the threads before closing their sockets. Any
    /// exception in this cleanup is logged and turns the result into false. Otherwise the base
    /// result is returned.
    /// </summary>
    public override bool Disconnect()
    {
        bool result = base.Disconnect();
        try
        {
            if (VideoChannel != null)
            {
                VideoChannel.Stop();
                VideoChannel = null;
            }
            if (AudioChannel != null)
            {
                AudioChannel.Stop();
                AudioChannel = null;
            }
            if (VideoUdpClient != null)
            {
                VideoUdpClient.Close();
                VideoUdpClient = null;
            }
            if (AudioUdpClient != null)
            {
                AudioUdpClient.Close();
                AudioUdpClient = null;
            }
        }
        catch (Exception ex)
        {
            Logger.LogError2(ex, "");
            return false;
        }
        return result;
    }

    protected override string BuildSetupRequest()
    {
        // This UdpClient constructor targets CameraHost on port 10000 and binds an OS-chosen local
        // port, which is what the next lines read.
        VideoUdpClient = new UdpClient(CameraHost, 10000);
        SessionInfo.ClientRtpPort = (VideoUdpClient.Client.LocalEndPoint as IPEndPoint).Port;
        // RTCP is announced as RTP port plus one. For example, local port 50000 gives
        // client_port=50000-50001.
        SessionInfo.ClientRtcpPort = (VideoUdpClient.Client.LocalEndPoint as IPEndPoint).Port + 1;
        // The CSeq value is AudioChannelCount before the post-increment. Both builders share this
        // counter, so consecutive requests get consecutive numbers. The Basic credential is the
        // Base64 encoding of RawUrl and AlternateUrl joined by a colon.
        string request = string.Format("SETUP rtsp://{0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nAuthorization: Basic {4}\r\nTransport: RTP/AVP;unicast;client_port={5}-{6}\r\n\r\n", CameraHost, UrlHelper.CombineUrl(RequestPath, SessionInfo.VideoTrackUrl), SessionInfo.AudioChannelCount++, ClientInfo.UserAgent, Base64Helper.Encode(string.Format("{0}:{1}", RawUrl, AlternateUrl)), SessionInfo.ClientRtpPort, SessionInfo.ClientRtcpPort);
        return request;
    }

    protected override string BuildSessionSetupRequest()
    {
        // The second SETUP repeats the same steps for the audio track with a second socket,
        // storing its ports in the SetupClient fields.
        AudioUdpClient = new UdpClient(CameraHost, 10000);
        SessionInfo.SetupClientRtpPort = (AudioUdpClient.Client.LocalEndPoint as IPEndPoint).Port;
        SessionInfo.SetupClientRtcpPort = (AudioUdpClient.Client.LocalEndPoint as IPEndPoint).Port + 1;
        string request = string.Format("SETUP rtsp://{0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nAuthorization: Basic {4}\r\nTransport: RTP/AVP;unicast;client_port={5}-{6}\r\n\r\n", CameraHost, UrlHelper.CombineUrl(RequestPath, SessionInfo.AudioTrackUrl), SessionInfo.AudioChannelCount++, ClientInfo.UserAgent, Base64Helper.Encode(string.Format("{0}:{1}", RawUrl, AlternateUrl)), SessionInfo.SetupClientRtpPort, SessionInfo.SetupClientRtcpPort);
        return request;
    }
}
