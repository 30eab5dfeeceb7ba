/*
 * Builds ONVIF schema objects for the media service: video and audio sources, profiles, source and
 * encoder configurations, and stream URIs, all from the channel configuration. The source and
 * profile lists walk the channels returned by the compatibility service and each channel's enabled
 * stream types. Single-object lookups parse a ChannelStreamToken, resolve its channel through the
 * config reader, and pass both to the objects generator. Resolution and frame-rate figures come
 * from the stream statistics provider. The class holds only collaborators set in its constructor,
 * so its methods need no call order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Gardalor.ClientServer.Onvif.ServiceReferences.Schema;
using Gardalor.Config;
using Gardalor.Config.CameraStreams;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Util;

class BaseMediaProvider
{
    private readonly OnvifCompatibilityService _onvifCompatibilityService;
    private readonly OnvifStreamStatisticsProvider _streamStatisticsProvider;
    private readonly OnvifObjectsGenerator _onvifObjectsGenerator;
    /// <summary>
    /// Built in the constructor from the same config reader rather than injected, so stream
    /// settings and channel lookups read one configuration source.
    /// </summary>
    private readonly ICameraStreamSettingsProvider _cameraStreamSettingsProvider;
    /// <summary>
    /// Protected, so subclasses can read the channel configuration directly.
    /// </summary>
    protected readonly IChannelsConfigReader _channelsConfigReader;

    public BaseMediaProvider(
        IChannelsConfigReader channelsConfigReader,
        OnvifCompatibilityService rtspSpecificInfoProvider,
        OnvifStreamStatisticsProvider streamStatisticsProvider,
        OnvifObjectsGenerator onvifObjectsGenerator)
    {
        _channelsConfigReader = channelsConfigReader;
        _onvifCompatibilityService = rtspSpecificInfoProvider;
        _streamStatisticsProvider = streamStatisticsProvider;
        _onvifObjectsGenerator = onvifObjectsGenerator;

        _cameraStreamSettingsProvider = new CameraStreamSettingsProvider(channelsConfigReader);
    }

    /// <summary>
    /// Returns one VideoSource per compatible channel, describing the enabled stream with the
    /// largest GetSquare value.
    /// </summary>
    public List<VideoSource> GetBaseVideoSources()
    {
        var videoSources = new List<VideoSource>();
        var onvifCompatibleSecChannels = _onvifCompatibilityService.GetOnvifCompatibleSecChannels();

        foreach (var channel in onvifCompatibleSecChannels)
        {
            // entity per channel id
            var streamTypes = _cameraStreamSettingsProvider.GetEnabledStreamTypes(channel.Id)
                .OrderBy(streamType => (int)streamType);

            var maxImageSize = 0;
            // If no enabled stream reports a positive area, the source keeps the main stream (SubStreamA)
            // and a 0x0 resolution.
            ChannelStreamTypes bestStreamType = ChannelStreamTypes.SubStreamA;
            Resolution bestResolution = new Resolution(0, 0);;

            // defining best resolution for current channel
            foreach (var streamType in streamTypes)
            {
                var videoStreamType = streamType.ToVideoChannelStreamType();
                var currentStreamResolution = _streamStatisticsProvider.GetResolution(channel.Id, videoStreamType);
                var squareSize = currentStreamResolution.GetSquare();
                // Example with GetSquare values 2073600 then 307200: the first stream stays best,
                // and a later stream must be strictly larger to replace it.
                if (squareSize > maxImageSize)
                {
                    maxImageSize = squareSize;
                    bestStreamType = videoStreamType;
                    bestResolution = currentStreamResolution;
                }
            }

            // creating entity
            var frameRateLimit = _streamStatisticsProvider.GetFrameRate(channel.Id, bestStreamType);
            var resolution = new VideoResolution
            {
                Height = bestResolution.Height,
                Width = bestResolution.Width
            };

            // The token is the bare channel Guid with no stream part; MediaService filters sources
            // by parsing it back with Guid.Parse.
            var videoSource = new VideoSource
            {
                token = channel.Id.ToString(),
                Framerate = frameRateLimit,
                Resolution = resolution,
            };

            videoSources.Add(videoSource);
        }

        return videoSources;
    }

    /// <summary>
    /// Only channels with sound enabled get an AudioSource, always reported as one channel; the
    /// others are left out of the list entirely.
    /// </summary>
    public List<AudioSource> GetBaseAudioSources()
    {
        var audioSources = new List<AudioSource>();
        var onvifCompatibleSecChannels = _onvifCompatibilityService.GetOnvifCompatibleSecChannels();

        foreach (var channel in onvifCompatibleSecChannels)
        {
            // entity per channel id
            if (channel.IsSoundOn)
            {
                var audioSource = new AudioSource
                {
                    token = channel.Id.ToString(),
                    Channels = 1
                };

                audioSources.Add(audioSource);
            }
        }

        return audioSources;
    }

    /// <summary>
    /// Produces one profile per enabled stream of each compatible channel, skipping streams whose
    /// format the compatibility service rejects; a channel with no accepted stream adds nothing.
    /// </summary>
    public List<Profile> GetBaseProfiles()
    {
        var profiles = new List<Profile>();
        var onvifCompatibleSecChannels = _onvifCompatibilityService.GetOnvifCompatibleSecChannels();

        foreach (var channel in onvifCompatibleSecChannels)
        {
            // Unlike in GetBaseVideoSources, these stream types are not sorted, so profile order
            // follows the settings provider.
            var streamTypes = _cameraStreamSettingsProvider.GetEnabledStreamTypes(channel.Id);

            foreach (var streamType in streamTypes)
            {
                var videoStreamFormat = channel.StreamsSettings[streamType].Parameters.StreamFormat;
                if (!_onvifCompatibilityService.IsVideoStreamFormatDistributionSupported(videoStreamFormat))
                    continue;

                // The token pairs channel Id with stream type, the form that GetBaseProfile and
                // the configuration getters parse back.
                var profileToken = new ChannelStreamToken(channel.Id, streamType);
                var profile = _onvifObjectsGenerator.GenerateProfile(channel, profileToken);
                profiles.Add(profile);
            }
        }

        return profiles;
    }

    /// <summary>
    /// Profile and configuration tokens share the ChannelStreamToken form. Each getter below parses
    /// the token, looks up the channel by Id, and throws ArgumentException naming the token if no
    /// channel is configured. No stream-format check is made here, unlike in GetBaseProfiles.
    /// </summary>
    public Profile GetBaseProfile(string profileToken)
    {
        var tokenData = ChannelStreamToken.Parse(profileToken);

        SecChannel secChannel;
        if (!ChannelsConfigReaderExtensions.TryGetChannelDefinition(_channelsConfigReader, tokenData.ChannelId, out secChannel))
            throw new ArgumentException(string.Format("Can't find channel for ProfileToken - {0}", profileToken));

        return _onvifObjectsGenerator.GenerateProfile(secChannel, tokenData);
    }

    /// <summary>
    /// Same lookup as GetBaseProfile; the parsed token, stream part included, goes to the generator
    /// unchanged.
    /// </summary>
    public VideoSourceConfiguration GetBaseVideoSourceConfiguration(string configurationToken)
    {
        var tokenData = ChannelStreamToken.Parse(configurationToken);

        SecChannel secChannel;
        if (!ChannelsConfigReaderExtensions.TryGetChannelDefinition(_channelsConfigReader, tokenData.ChannelId, out secChannel))
            throw new ArgumentException(string.Format("Can't find channel for VideoSourceConfigToken - {0}", configurationToken));

        return _onvifObjectsGenerator.GenerateVideoSourceConfiguration(secChannel, tokenData);
    }

    public VideoEncoderConfiguration GetBaseVideoEncoderConfiguration(string configurationToken)
    {
        var tokenData = ChannelStreamToken.Parse(configurationToken);

        SecChannel secChannel;
        if (!ChannelsConfigReaderExtensions.TryGetChannelDefinition(_channelsConfigReader, tokenData.ChannelId, out secChannel))
            throw new ArgumentException(string.Format("Can't find channel for VideoEncoderConfigToken - {0}", configurationToken));

        return _onvifObjectsGenerator.GenerateVideoEncoderConfiguration(secChannel, tokenData);
    }

    public AudioSourceConfiguration GetBaseAudioSourceConfiguration(string configurationToken)
    {
        var tokenData = ChannelStreamToken.Parse(configurationToken);

        SecChannel secChannel;
        if (!ChannelsConfigReaderExtensions.TryGetChannelDefinition(_channelsConfigReader, tokenData.ChannelId, out secChannel))
            throw new ArgumentException(string.Format("Can't find channel for AudioSourceConfigToken - {0}", configurationToken));

        return _onvifObjectsGenerator.GenerateAudioSourceConfiguration(secChannel, tokenData);
    }

    public AudioEncoderConfiguration GetBaseAudioEncoderConfiguration(string configurationToken)
    {
        var tokenData = ChannelStreamToken.Parse(configurationToken);

        SecChannel secChannel;
        if (!ChannelsConfigReaderExtensions.TryGetChannelDefinition(_channelsConfigReader, tokenData.ChannelId, out secChannel))
            throw new ArgumentException(string.Format("Can't find channel for AudioEncoderConfigToken - {0}", configurationToken));

        return _onvifObjectsGenerator.GenerateAudioEncoderConfiguration(secChannel, tokenData);
    }

    /// <summary>
    /// The host of the address the request arrived on (the WCF Via) becomes the stream URI host.
    /// OperationContext.Current is set only inside a WCF operation, so this must run while serving
    /// a request. The channel is only parsed from the token, not looked up.
    /// </summary>
    public string GetStreamUriForHost(string profileToken)
    {
        var serverIp = OperationContext.Current.IncomingMessageProperties.Via.Host;
        var channelInfo = ChannelStreamToken.Parse(profileToken);

        var uri = _onvifCompatibilityService.BuildStreamUri(serverIp, channelInfo);
        return uri;
    }
}
