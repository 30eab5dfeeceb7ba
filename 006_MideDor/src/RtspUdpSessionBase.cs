/*
 * Adds UDP media sockets to a TcpRtspSession. Each SETUP request builder opens a UdpClient, stores
 * its bound local port and the following port in State, and writes both into the Transport header
 * as client_port. Stop stops the base session first, then the receiver helpers, then closes the
 * clients. It sets each field to null so a repeated Stop skips it. An exception during this
 * cleanup is logged and makes Stop return false.
 */
using MideDor.DevCon.GallaDor.Basic.RTP.Core;
using System;
using System.Net;
using System.Net.Sockets;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;

public abstract class RtspUdpSessionBase : TcpRtspSession
{
    protected UdpClient VideoClient;
    protected UdpClient AudioClient;
    protected ThreadHelper VideoReceiver;
    protected ThreadHelper AudioReceiver;
    private object syncRoot = new object();

    public RtspUdpSessionBase(string manufacturer, string firmwareVersion, NetworkStreamType streamType, string host, int port, string path, bool useTcpTransport, bool allowRetry)
        : base(manufacturer, firmwareVersion, streamType, host, port, path, useTcpTransport, allowRetry)
    {
        VideoReceiver = null;
        AudioReceiver = null;
    }

    public override bool Stop()
    {
        // The base session is stopped before the UDP resources, and its result is returned unless
        // the cleanup throws.
        var result = base.Stop();
        try
        {
            if (VideoReceiver != null)
            {
                VideoReceiver.Stop();
                VideoReceiver = null;
            }
            if (AudioReceiver != null)
            {
                AudioReceiver.Stop();
                AudioReceiver = null;
            }
            
            if (VideoClient != null)
            {
                VideoClient.Close();
                VideoClient = null;
            }
            if (AudioClient != null)
            {
                AudioClient.Close();
                AudioClient = null;
            }
        }
        catch (Exception ex)
        {
            Logger.LogError2(ex, "");
            return false;
        }
        return result;
    }

    protected override string BuildSetupVideoRequest()
    {
        // The bound port is read back from LocalEndPoint rather than taken from the factory
        // argument; the video client passes UseTcpTransport as the third factory flag.
        VideoClient = SocketFactory2.CreateUdpClient(Host, new int?(10000), UseTcpTransport, AllowRetry, false, false);
        // The RTP port and the port after it are stored; a local port of 50000 gives
        // client_port=50000-50001 in the header.
        State.VideoRtpPort = ((IPEndPoint)VideoClient.Client.LocalEndPoint).Port;
        State.ReadTimeout = ((IPEndPoint)VideoClient.Client.LocalEndPoint).Port + 1;
        // StreamIndex is post-incremented, so this request sends the current value as CSeq and the
        // next request uses the value plus one; the credentials go as Base64 of UserName:Password
        // in a Basic header.
        var text = string.Format("SETUP rtsp://{0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nAuthorization: Basic {4}\r\nTransport: RTP/AVP;unicast;client_port={5}-{6}\r\n\r\n", new object[]
        {
            Host,
            RtspUrlHelper.Combine(StreamPath, State.StreamPath),
            State.StreamIndex++,
            ClientInfo.UserAgent,
            Base64Helper.Encode($"{UserName}:{Password}"),
            State.VideoRtpPort,
            State.ReadTimeout
        });
        return text;
    }

    protected override string BuildSetupAudioRequest()
    {
        // The audio client mirrors the video setup but passes false as the third factory flag and
        // stores its two ports in State.Bitrate and State.FrameRate.
        AudioClient = SocketFactory2.CreateUdpClient(Host, new int?(10000), false, AllowRetry, false, false);
        State.Bitrate = ((IPEndPoint)AudioClient.Client.LocalEndPoint).Port;
        State.FrameRate = ((IPEndPoint)AudioClient.Client.LocalEndPoint).Port + 1;
        // The URL combines StreamPath with State.StreamUrl, while the video request combines it
        // with State.StreamPath.
        var text = string.Format("SETUP rtsp://{0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nAuthorization: Basic {4}\r\nTransport: RTP/AVP;unicast;client_port={5}-{6}\r\n\r\n", new object[]
        {
            Host,
            RtspUrlHelper.Combine(StreamPath, State.StreamUrl),
            State.StreamIndex++,
            ClientInfo.UserAgent,
            Base64Helper.Encode($"{UserName}:{Password}"),
            State.Bitrate,
            State.FrameRate
        });
        return text;
    }
}
