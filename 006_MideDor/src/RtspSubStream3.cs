/*
 * Opens an RTSP stream over TCP: OpenStream fills the inherited stream options from the connection
 * parameters, gets the port and media path from the two overrides, opens the transport and builds
 * RTP channels only when the open succeeds.
 */
using System.Net.Sockets;
using System.Threading;
using Basic;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices;
using Basic.Exceptions;
using Gardalor.Config;
using Basic.Protocols.RtspRtp.Rtsp;
using RtspStreamBase2 = Basic.Device.Ip.Cameras.Common.Rtp.RtspFrameProvider;

class RtspSubStream3 : RtspStreamBase2
{
    public RtspSubStream3(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams) { }

    protected override bool OpenStream(CancellationToken cancellationToken)
    {
        StreamOptions4.Host = this.IpAddress;
        StreamOptions4.Login = conParams.Login; StreamOptions4.Password = conParams.Password;
        // A null or empty host throws ConnectionException before any connection is tried.
        if (string.IsNullOrEmpty(StreamOptions4.Host))
            throw new Basic.Exceptions.ConnectionException("Отсутствует IP-адрес для подключения");
        StreamOptions4.MediaPath = this.GetMediaPath();
        if (StreamOptions4.MediaPath == null)
            throw new Basic.Exceptions.ConnectionException("Отсутствует RTSP медиапуть для подключения");
        StreamOptions4.Port = this.GetTcpPort();

        this.transport = CreateTransport
            (this.StreamOptions4, ConnectionType.Tcp);
        bool connected = this.transport.Open();
        if (connected)
            this.rtpChannels =
                this.BuildRtpChannels(
                    this.transport.CurrentStreamInfo);
        return connected;
    }

    /// <summary>
    /// JPEG uses 1852 and other formats use 554, and a port marked externally defined in
    /// ExternalNetworkPortStorage replaces either one, so an H.264 stream with no override connects
    /// to 554.
    /// </summary>
    protected override int GetTcpPort()
    {
        int port = subParams.StreamFormat == VideoStreamFormats.JPEG ? 1852 : 554;
        if (!conParams.ExternalNetworkPortStorage[port].IsExternallyDefined)
        {
            return port;
        }
        else
        {
            return conParams.ExternalNetworkPortStorage[port].PortValue;
        }
    }

    protected override string GetMediaPath()
    {
        return "/";
    }
}
