/*
 * Adds UDP transport to the RTSP session base class. The SETUP builders each open a UdpClient,
 * store its local port in RtspMethods as the RTP port (with the RTCP port one above it), and
 * return a SETUP request that advertises that pair to the server. Derived classes later connect
 * those same clients and store their receive threads in the shared fields. Release undoes both: it
 * stops the threads and then closes the clients.
 */
using System;
using MideDor.DevCon.GallaDor.Basic.RTP.Core;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;

/// <summary>
/// Базовый класс для потоков, основанных на UDP
/// </summary>
public abstract class RtspReceiverBase : RtspSessionBase2
{
    /// <summary>
    /// Created by CreateVideoSetupRequest. Derived classes later connect it and read from it; it
    /// stays null until SETUP has been built.
    /// </summary>
    protected UdpClient videoClient = null;
    protected UdpClient audioClient = null;
    /// <summary>
    /// Set by a derived Start and stopped by Release.
    /// </summary>
    protected Thread videoThread = null;
    protected Thread audioThread = null;
    private object syncRoot = new object();

    /// <summary>
    /// Конструктор класса
    /// </summary>
    /// <param name="address"></param>
    /// <param name="port"></param>
    /// <param name="streamType"></param>
    /// <param name="mediaUri"></param>
    /// <param name="keepAliveInterval"></param>
    /// <param name="login"></param>
    /// <param name="useTcp"></param>
    /// <param name="digitalCamera"></param>
    public RtspReceiverBase(string address, string port, NetworkStreamType streamType, string mediaUri, int keepAliveInterval, string login, bool useTcp, bool digitalCamera) : base(address, port, streamType, mediaUri, keepAliveInterval, login, useTcp, digitalCamera)
    {
        videoThread = null; audioThread = null;
    }

    /// <summary>
    /// Освобождение ресурсов
    /// (closing of the socket and the threads destruction)
    /// </summary>
    /// <returns>success</returns>
    public override bool Release()
    {
        bool result;
        // The base session is released first. A failure in the local cleanup below turns the
        // result false even if the base succeeded.
        result = base.Release();
        try
        {
            if (videoThread != null)
            {
                ThreadHelper.Stop(videoThread);
                // Clearing each field after it is stopped or closed lets a second Release call
                // skip what is already gone.
                videoThread = null;
            }
            if (audioThread != null)
            {
                ThreadHelper.Stop(audioThread);
                audioThread = null;
            }
            if (videoClient != null)
            {
                videoClient.Close();
                videoClient = null;
            }
            if (audioClient != null)
            {
                audioClient.Close();
                audioClient = null;
            }
        }
        catch (Exception ex)
        {
            Logger.LogException(ex, "");
            result = false;
        }
        return result;
    }

    /// <summary>
    /// Создает запрос SETUP для видеоданных
    /// </summary>
    /// <returns></returns>
    protected override string CreateVideoSetupRequest()
    {
        // The video client passes videoBindFlag where the audio client passes false. The chosen
        // local port is read back from the socket right after creation.
        videoClient = DiscoverySettingsFactory.CreateUdpClient(
            Host, 10000, videoBindFlag, localBindAddress, false, false
            );
        RtspMethods.VideoRtpPort = ((IPEndPoint)videoClient.Client.LocalEndPoint).Port;
        // The advertised RTCP port is the RTP port plus one. For example, local port 50000 gives
        // client_port=50000-50001.
        RtspMethods.VideoRtcpPort = ((IPEndPoint)videoClient.Client.LocalEndPoint).Port + 1;
        // SequenceNumber is post-incremented, so this request carries the current CSeq and the
        // next request gets the following number. The Authorization header carries
        // userName:password encoded by Base64Decoder.Encode.
        string request = string.Format(
            "SETUP rtsp://{0}{1} RTSP/1.0\r\n" +
            "CSeq: {2}\r\n" +
            "User-Agent: {3}\r\n" +
            "Authorization: Basic {4}\r\n" +
            "Transport: RTP/AVP;unicast;client_port={5}-{6}\r\n\r\n",
            Host,
            ConfigParser.CombinePath(Path, RtspMethods.VideoControl),
            RtspMethods.SequenceNumber++,
            QueryStringBuilder.UserAgent,
            Base64Decoder.Encode(string.Format("{0}:{1}", userName, password)),
            RtspMethods.VideoRtpPort, RtspMethods.VideoRtcpPort
            );
        return request;
    }

    /// <summary>
    /// Создает запрос SETUP для аудиоданных
    /// </summary>
    /// <returns></returns>
    protected override string CreateAudioSetupRequest()
    {
        // The audio client is built like the video one, but its bind flag is fixed to false.
        audioClient = DiscoverySettingsFactory.CreateUdpClient(
            Host, 10000, false, localBindAddress, false, false
            );
        RtspMethods.AudioRtpPort = ((IPEndPoint)audioClient.Client.LocalEndPoint).Port;
        RtspMethods.AudioRtcpPort = ((IPEndPoint)audioClient.Client.LocalEndPoint).Port + 1;
        string request = String.Format(
            "SETUP rtsp://{0}{1} RTSP/1.0\r\n" +
            "CSeq: {2}\r\n" +
            "User-Agent: {3}\r\n" +
            "Authorization: Basic {4}\r\n" +
            "Transport: RTP/AVP;unicast;client_port={5}-{6}\r\n\r\n",
            Host,
            ConfigParser.CombinePath(Path, RtspMethods.AudioControl),
            RtspMethods.SequenceNumber++,
            QueryStringBuilder.UserAgent,
            Base64Decoder.Encode(string.Format("{0}:{1}", userName, password)),
            RtspMethods.AudioRtpPort, RtspMethods.AudioRtcpPort);
        return request;
    }
}
