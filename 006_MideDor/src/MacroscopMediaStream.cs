/*
 * Supplies the RTSP path and port for a device stream by asking the device over HTTP, on top of a
 * base RTSP frame provider. The constructor forces a TCP-only connection and creates a
 * DeviceInfoClient from the same connection parameters. The base class calls the two overrides.
 * Each call makes a fresh HTTP query, so the port and metadata check reflect the device's state at
 * that moment.
 */
using System.Collections.Generic;
using  Gardalor.RealTimeFrameProviding;
using Basic.Protocols.RtspRtp;
using Gardalor;

internal class MacroscopMediaStream : Basic.Device.Ip.Cameras.Common.Rtp.RtspFrameProvider
{
    private readonly DeviceInfoClient _rtspHelper;
    public MacroscopMediaStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        // This sets the connection order on the base class's client before any connection is
        // opened by this instance.
        client.ConnectionOrder = Basic.Protocols.RtspRtp.Rtsp.RtspProtocolConnectionOrder.OnlyTCP;
        _rtspHelper = new DeviceInfoClient(conParams);
    }
    

    protected override string GetMediaPath()
    {
        // Only the Main stream type selects channel 0; every other stream type maps to channel 1,
        // giving "/id=0" or "/id=1".
        bool mainStream = SubParams.StreamType == Gardalor.StreamTypes.Main;
        int videoChannelId = mainStream ? 0 : 1;

        var startStreamingParams = string.Format("/id={0}", videoChannelId);

        // The metadata suffix is requested only for the main stream, only when camera motion
        // detection is enabled in the parameters, and only if the device reports the capability,
        // e.g. "/id=0;metadata=vnd.onvif.metadata;".
        if (mainStream && ConParams.IsCamMDEnabled)
        {
            var isCamMetadataEnabled = _rtspHelper.HasDetectionCapability();
            if (isCamMetadataEnabled)
            {
                startStreamingParams = string.Format("{0};metadata=vnd.onvif.metadata;", startStreamingParams);
            }
        }
        return startStreamingParams;
    }

    /// <summary>
    /// Returns the port the device reports, or 554 when the reply is empty or unreadable.
    /// </summary>
    protected override int GetTcpPort()
    {
        return _rtspHelper.GetRtspPort();
    }
}
