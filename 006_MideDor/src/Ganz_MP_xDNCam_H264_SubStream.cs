using System.Threading;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Ip.Cameras.Common.Rtp;

/// <summary>
/// The Ganz MP-xDN RTSP sub-stream base (named by VivotekRtspProvider): OnStarting of the driver finds
/// the host, the media path and the RTSP port on the camera, then the stream is played at _RtspPort and Path2 through
/// 003's RTSP client.
/// </summary>
public abstract class Ganz_MP_xDNCam_H264_SubStream : RtspFrameProvider
{
    // The camera's RTSP port; the driver sets it from the camera's answer, else the standard RTSP port stays.
    protected int _RtspPort = 554;

    protected Ganz_MP_xDNCam_H264_SubStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected string host { get => ipAddress; set => ipAddress = value; }
    protected string Path2 { get => auxiliaryText; set => auxiliaryText = value; }
    protected System.Net.NetworkCredential Credentials2 => credentials;

    /// <summary>
    /// The media path the driver finds on the camera; a driver that sets Path2 itself keeps it.
    /// </summary>
    protected virtual string GetRtspSuffix()
    {
        return Path2;
    }

    /// <summary>
    /// No credentials in the RTSP address (the answer of every driver of the family): the client authenticates itself.
    /// </summary>
    protected virtual string GetRtspUserAuthenticationString()
    {
        return null;
    }

    /// <summary>
    /// The driver's hook before the RTSP session: false stops the connection.
    /// </summary>
    protected virtual bool OnStarting(CancellationToken ct)
    {
        return true;
    }

    protected override bool OpenStream(CancellationToken token)
    {
        if (!OnStarting(token))
            return false;
        return base.OpenStream(token);
    }

    protected override int GetTcpPort()
    {
        return _RtspPort;
    }
}
