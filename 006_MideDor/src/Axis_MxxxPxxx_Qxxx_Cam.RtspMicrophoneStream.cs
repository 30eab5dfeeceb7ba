// The class RtspMicrophoneStream, the M/P/Q microphone sound asked over RTSP at the path
// AxisStreamingSource.BuildStreamUri gives, on the RTSP port param.cgi gives, TCP only. Joined (README): RtspFrameProvider
// = 003's (the file's own using), StreamType() = GetStreamType(), NetworkStreamType.RTP_OVER_TCP = AudioOnly (the base
// hands it on as the media asked for; the out twin RtspPrimariesProcessing/RtspPrimaryStream.cs returns Audio there),
// StreamOptions4.SetConnectionOrder(TCP)/SetEnabled(true) = ConnectionOrder = OnlyTCP/UseKeepAlive = true.
using Basic.Device.Ip.Cameras.Common.Rtp;
using System;
using System.Collections.Generic;
using Gardalor.RealTimeFrameProviding;
using Basic.Protocols.RtspRtp.Rtsp;

public class RtspMicrophoneStream : RtspFrameProvider
{
    private readonly AxisStreamingSource _camHelper;

    public RtspMicrophoneStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(GetMicrophoneConnectionParameters(conParams, subParams), subParams)
    {
        // The microphone stream is forced onto TCP, which matches the RTP_OVER_TCP type that
        // StreamType reports.
        StreamOptions4.ConnectionOrder = RtspProtocolConnectionOrder.OnlyTCP;
        StreamOptions4.UseKeepAlive = true;
        _camHelper = new AxisStreamingSource(conParams, subParams);
    }

    protected override int GetTcpPort()
    {
        return _camHelper.GetRtspPort();
    }

    protected override string GetMediaPath()
    {
        return _camHelper.BuildStreamUri();
    }

    protected override NetworkStreamType GetStreamType()
    {
        return NetworkStreamType.AudioOnly;
    }

    private static ConnectionParameters GetMicrophoneConnectionParameters(ConnectionParameters camConnectionParameters, SubStreamParameters subParams)
    {
        // When AdditionalParams is empty, the camera's own connection parameters are used
        // unchanged. Otherwise, AdditionalParams is passed as the second constructor argument, and
        // everything else except the port storage is copied from the camera.
        if (String.IsNullOrEmpty(subParams.AdditionalParams))
        {
            return camConnectionParameters;
        }

        // The new port storage holds only port 554. It keeps an externally defined mapping when
        // the camera has one, and otherwise falls back to 554 itself.
        var newExtStorage = new Dictionary<int, ExternalNetworkPortInfo>();
        if (camConnectionParameters.ExternalNetworkPortStorage[554].IsExternallyDefined)
        {
            newExtStorage[554] = new ExternalNetworkPortInfo(camConnectionParameters.ExternalNetworkPortStorage[554].PortValue, true);
        }
        else
        {
            newExtStorage[554] = new ExternalNetworkPortInfo(554, false);
        }

        var conParams = new ConnectionParameters(camConnectionParameters.Id,
                                                 subParams.AdditionalParams,
                                                 camConnectionParameters.ChannelNum,
                                                 camConnectionParameters.DevTypeId,
                                                 camConnectionParameters.IsMultiChannelServer,
                                                 camConnectionParameters.IsNarrow,
                                                 camConnectionParameters.IsSoundOn,
                                                 camConnectionParameters.IsTransmitSoundOn,
                                                 camConnectionParameters.Login,
                                                 camConnectionParameters.Password,
                                                 camConnectionParameters.IsCamMDEnabled,
                                                 camConnectionParameters.IsPTZ,
                                                 camConnectionParameters.IsIOProcessingOn,
                                                 camConnectionParameters.IsUseHttpProxyServer,
                                                 newExtStorage,
                                                 camConnectionParameters.PanoramicMode,
                                                 camConnectionParameters.WasherParameters,
                                                 camConnectionParameters.ExternalDeviceinformation,
                                                 camConnectionParameters.SDVideoCorrectionEnabled,
                                                 camConnectionParameters.SDVideoStabilizationEnabled,
                                                 camConnectionParameters.IsIpv6Enabled);
        return conParams;
    }
}
