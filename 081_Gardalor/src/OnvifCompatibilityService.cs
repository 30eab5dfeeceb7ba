/*
 * Decides which configured channels can be served through the ONVIF front end and builds RTSP URIs
 * for them. A channel qualifies when at least one of its enabled streams uses a format the RTSP
 * server can distribute: H.264 always, and MJPEG only when the server settings enable it. The
 * channel lists are returned as lazy LINQ queries, so the configuration is read again each time a
 * result is enumerated. The ONVIF password is hashed once in the constructor and the hash is
 * embedded in every URI.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using Gardalor.Config;
using Gardalor.Config.CameraStreams;
using Gardalor.RealTimeFrameProviding;

class OnvifCompatibilityService
{
    private readonly IChannelsConfigReader _channelsConfigReader;
    private readonly IRtChannelsProvider _rtChannelsProvider;
    private readonly RTSPServerSettings _rtspServerSettings;
    private readonly string _onvifPasswordHash;
    private readonly ICameraStreamSettingsProvider _cameraStreamSettingsProvider;


    public OnvifCompatibilityService(
        IChannelsConfigReader channelsConfigReader,
        IRtChannelsProvider rtChannelsProvider,
        RTSPServerSettings rtspServerSettings,
        string plainOnvifPassword)
    {
        _channelsConfigReader = channelsConfigReader;
        _rtspServerSettings = rtspServerSettings;
        _rtChannelsProvider = rtChannelsProvider;

        _onvifPasswordHash = MD5Helper.MD5HashWithCheckEmpty(plainOnvifPassword);
        // Built from the same config reader as the channel definitions, so enabled stream types
        // and stream settings come from one configuration.
        _cameraStreamSettingsProvider = new CameraStreamSettingsProvider(channelsConfigReader);
    }

    public IEnumerable<SecChannel> GetOnvifCompatibleSecChannels()
    {
        return GetEnabledSecChannels()
            .Where(IsChannelCompatibleWithOnvifServer);
    }

    public IEnumerable<RealTimeCameraChannel> GetOnvifCompatibleRtChannels()
    {
        return _rtChannelsProvider.GetAllRealTimeCameraChannels()
            .Where(rtch => IsChannelCompatibleWithOnvifServer(rtch.ChDef));
    }

    public string BuildStreamUri(string serverTargetIp, ChannelStreamToken resolvedToken)
    {
        if (!_rtspServerSettings.IsEnabled)
        {
            throw new InvalidOperationException($"Cannot provide stream URI - RTSP Server disabled");
        }

        if (!_channelsConfigReader.TryGetChannelDefinition(resolvedToken.ChannelId, out SecChannel channelDef))
        {
            throw new ArgumentException($"Cannot provide stream URI - channel for token '{resolvedToken}' not found");
        }

        string result = $"rtsp://{serverTargetIp}:{_rtspServerSettings.Port}/rtsp" +
                        $"?channelid={resolvedToken.ChannelId}" +
                        $"&login=onvif" +
                        $"&password={_onvifPasswordHash}";

        if (channelDef.IsSoundOn)
        {
            result += "&sound=on";
        }

        // The stream type is written from the enum member name, so Extra2 becomes "extra2" here
        // rather than the token name "secondalt".
        string streamTypeString = resolvedToken.StreamType
            .ToString()
            .ToLowerInvariant();

        result += $"&streamtype={streamTypeString}";


        return result;
    }

    public bool IsChannelIdCompatible(Guid channelId)
    {
        ChannelFullConfig channelConfig = _channelsConfigReader.FindChannelConfig(channelId);
        // An unknown channel id returns false instead of throwing. Unlike
        // GetOnvifCompatibleSecChannels, this path applies no IsDisabled filter.
        if (channelConfig == null) return false;

        return IsChannelCompatibleWithOnvifServer(channelConfig.ChDef);
    }

    public virtual bool IsVideoStreamFormatDistributionSupported(VideoStreamFormats videoStreamFormat)
    {
        // H.264 is always accepted, and MJPEG only when IsMjpegEnabled is set; every other format
        // returns false. The method is virtual, so subclasses can change which channels count as
        // compatible.
        return videoStreamFormat == VideoStreamFormats.H264 ||
               (_rtspServerSettings.IsMjpegEnabled && videoStreamFormat == VideoStreamFormats.Mjpeg);
    }

    private bool IsChannelCompatibleWithOnvifServer(SecChannel channelDefinition)
    {
        // Returns true at the first enabled stream whose format is distributable. A channel with
        // no enabled streams, or none in a supported format, is incompatible.
        foreach (StreamTypes streamType in _cameraStreamSettingsProvider.GetEnabledStreamTypes(channelDefinition.Id))
        {
            VideoStreamFormats format = channelDefinition.StreamsSettings[streamType].Parameters.StreamFormat;
            if (IsVideoStreamFormatDistributionSupported(format))
            {
                return true;
            }
        }
        return false;
    }

    private IEnumerable<SecChannel> GetEnabledSecChannels()
    {
        return _channelsConfigReader.SecChannels
            .Where(x => !x.IsDisabled);
    }
}
