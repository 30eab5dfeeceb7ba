/*
 * Carries the ports, server id, RTSP settings, plain ONVIF password and channel dependencies an
 * ONVIF server needs, all captured in the constructor. Every value is read-only except HttpsPort,
 * whose public setter lets it change after construction.
 */
using System;
using Gardalor;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;

public sealed class OnvifServerContext
{
    private readonly int _httpPort;
    private int _httpsPort;
    private readonly Guid _serverId;
    /// <summary>
    /// Kept as plain text here, whereas OnvifAuthorizator keeps only the MD5 hash of the same kind
    /// of setting.
    /// </summary>
    private readonly string _plainPassword;

    public OnvifServerContext(
        int httpOnvifPort, int httpsOnvifPort, Guid serverId, RTSPServerSettings rtspSettings,
        string plainOnvifPassword, IChannelsConfigReader channelsConfigReader,
        IRtChannelsController rtChannelsController)
    {
        _httpPort = httpOnvifPort;
        // Assigned through the property setter, the only writable member, rather than directly to
        // the field.
        HttpsPort = httpsOnvifPort;
        _serverId = serverId;
        RtspSettings = rtspSettings;
        _plainPassword = plainOnvifPassword;
        ChannelsConfigReader = channelsConfigReader;
        RtChannelsController = rtChannelsController;
    }


    public int HttpPort
    {
        get { return _httpPort; }
    }

    public int HttpsPort
    {
        get { return _httpsPort; }
        set { _httpsPort = value; }
    }

    public Guid ServerId
    {
        get { return _serverId; }
    }

    public RTSPServerSettings RtspSettings { get; }

    public string PlainPassword
    {
        get { return _plainPassword; }
    }

    public IChannelsConfigReader ChannelsConfigReader { get; }

    public IRtChannelsController RtChannelsController { get; }
}
