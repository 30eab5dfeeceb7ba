/*
 * Implements the ONVIF Media2 contract by turning each supported request into BaseMediaProvider
 * calls and converting the returned schema objects to Media2 types with Media2Converter. Requests
 * name their target with a configuration or profile token. SelectToken prefers the configuration
 * token, and both kinds parse as ChannelStreamToken, so a profile token works wherever a
 * configuration token is accepted. Reads of profiles, source and encoder configurations, their
 * options and stream URIs are served. Every create, add, remove, delete and set operation throws
 * NotSupportedException. Unknown channels and missing tokens surface as ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.ClientServer.Onvif.ServiceReferences.Media2;
using Gardalor.ClientServer.Onvif.ServiceReferences.Schema;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Util;

class MediaService : IMedia2
{
    private readonly BaseMediaProvider _baseMediaProvider;
    /// <summary>
    /// Kept alongside the provider because the Media2 converters for profiles and video encoder
    /// configurations also read channel configuration.
    /// </summary>
    private readonly IChannelsConfigReader _channelsConfigReader;

    public MediaService(
        IChannelsConfigReader channelsConfigReader,
        OnvifCompatibilityService rtspSpecificInfoProvider,
        OnvifStreamStatisticsProvider streamStatisticsProvider,
        OnvifObjectsGenerator onvifObjectsGenerator)
    {
        // The provider is created here from the injected collaborators, so both layers share one
        // config reader.
        _baseMediaProvider = new BaseMediaProvider(
            channelsConfigReader,
            rtspSpecificInfoProvider,
            streamStatisticsProvider,
            onvifObjectsGenerator);
        _channelsConfigReader = channelsConfigReader;
    }

    /// <summary>
    /// Appends the fixed path to baseUrl exactly as given; the suffix begins with a slash and
    /// nothing is trimmed.
    /// </summary>
    public static string BuildMediaServiceUrl(string baseUrl)
    {
        return $"{baseUrl}/onvif/media2";
    }

    /// <summary>
    /// A null or empty Token returns every profile. Otherwise it returns exactly one profile, or
    /// GetBaseProfile throws ArgumentException when the token's channel is not configured.
    /// </summary>
    public GetProfilesResponse1 GetProfiles(GetProfilesRequest1 request)
    {
        // Only the single-token branch adds to this list; the empty-token branch replaces it with
        // the provider's list.
        var profiles = new List<Profile>();

        if (string.IsNullOrEmpty(request.Token))
        {
            profiles = _baseMediaProvider.GetBaseProfiles();
        }
        else
        {
            var profile = _baseMediaProvider.GetBaseProfile(request.Token);
            profiles.Add(profile);
        }

        var mediaProfiles = Media2Converter.ConvertProfilesToMediaProfiles(profiles, _channelsConfigReader).ToArray();
        return new GetProfilesResponse1
        {
            Profiles = mediaProfiles
        };
    }

    /// <summary>
    /// Always answers with a one-element array for the selected token; with neither token given,
    /// SelectToken throws instead of listing every configuration.
    /// </summary>
    public GetVideoSourceConfigurationsResponse1 GetVideoSourceConfigurations(GetVideoSourceConfigurationsRequest1 request)
    {
        var configToken = SelectToken(request.ConfigurationToken, request.ProfileToken);

        var configuration = _baseMediaProvider.GetBaseVideoSourceConfiguration(configToken);

        return new GetVideoSourceConfigurationsResponse1(new[] { configuration });
    }

    public GetAudioSourceConfigurationsResponse1 GetAudioSourceConfigurations(GetAudioSourceConfigurationsRequest1 request)
    {
        var configToken = SelectToken(request.ConfigurationToken, request.ProfileToken);

        var configuration = _baseMediaProvider.GetBaseAudioSourceConfiguration(configToken);

        return new GetAudioSourceConfigurationsResponse1(new[] { configuration });
    }

    /// <summary>
    /// Encoder lookups go through the private helpers below, so the options methods reuse the same
    /// token selection and conversion.
    /// </summary>
    public GetVideoEncoderConfigurationsResponse1 GetVideoEncoderConfigurations(GetVideoEncoderConfigurationsRequest1 request)
    {
        var videoEncoderConfig = GetVideoEncoderConfiguration(request.ConfigurationToken, request.ProfileToken);
        return new GetVideoEncoderConfigurationsResponse1(new[] { videoEncoderConfig });
    }

    public GetAudioEncoderConfigurationsResponse1 GetAudioEncoderConfigurations(GetAudioEncoderConfigurationsRequest1 request)
    {
        var audioEncoderConfig = GetAudioEncoderConfiguration(request.ConfigurationToken, request.ProfileToken);
        return new GetAudioEncoderConfigurationsResponse1(new[] { audioEncoderConfig });
    }

    /// <summary>
    /// Unlike the configuration getters, this accepts neither token and then builds options over
    /// every video source. Sources are cast to DeviceEntity for the shared filter and cast back
    /// afterwards.
    /// </summary>
    public VideoSourceConfigurationOptions GetVideoSourceConfigurationOptions(string configurationToken, string profileToken)
    {
        var entities = _baseMediaProvider.GetBaseVideoSources()
            .Cast<DeviceEntity>();
        var filteredEntities = FilterConfigurationEntitiesByTokens(entities, configurationToken, profileToken)
            .Cast<VideoSource>()
            .ToList();

        return Media2Converter.MakeOptionsForVideoSources(filteredEntities);
    }

    /// <summary>
    /// Audio sources exist only for channels with sound on, so a token for a silent channel matches
    /// nothing and the filter throws ArgumentException.
    /// </summary>
    public AudioSourceConfigurationOptions GetAudioSourceConfigurationOptions(string configurationToken, string profileToken)
    {
        var entities = _baseMediaProvider.GetBaseAudioSources().Cast<DeviceEntity>();
        var filteredEntities = FilterConfigurationEntitiesByTokens(entities, configurationToken, profileToken)
            .Cast<AudioSource>()
            .ToList();

        return Media2Converter.MakeOptionsForAudioSources(filteredEntities);
    }

    /// <summary>
    /// Options come from the converted current encoder configuration of the single selected stream
    /// and are returned as a one-entry array.
    /// </summary>
    public GetVideoEncoderConfigurationOptionsResponse GetVideoEncoderConfigurationOptions(
        GetVideoEncoderConfigurationOptionsRequest request)
    {
        var options = Media2Converter.MakeOptionsForVideoEncoder2(
            GetVideoEncoderConfiguration(request.ConfigurationToken, request.ProfileToken));

        return new GetVideoEncoderConfigurationOptionsResponse
        {
            Options = new[] { options }
        };
    }

    public GetAudioEncoderConfigurationOptionsResponse GetAudioEncoderConfigurationOptions(
        GetAudioEncoderConfigurationOptionsRequest request)
    {
        var options = Media2Converter.MakeOptionsForAudioEncoder2(
            GetAudioEncoderConfiguration(request.ConfigurationToken, request.ProfileToken));

        return new GetAudioEncoderConfigurationOptionsResponse
        {
            Options = new[] { options }
        };
    }

    /// <summary>
    /// A Protocol of exactly "RtspMulticast" or "RtspUnicast" is rejected with ArgumentException.
    /// Any other value, including null, goes on to build a URI from ProfileToken alone.
    /// </summary>
    public GetStreamUriResponse GetStreamUri(GetStreamUriRequest request)
    {
        if (request.Protocol == "RtspMulticast" || request.Protocol == "RtspUnicast")
            throw new ArgumentException("Requested RTSP stream parameters not supported");

        var uri = _baseMediaProvider.GetStreamUriForHost(request.ProfileToken);

        return new GetStreamUriResponse()
        {
            Uri = uri
        };
    }

    /// <summary>
    /// Matches entities by channel only: each entity token, a channel Guid string, is compared with
    /// the parsed ChannelId, and the stream part is ignored. For example, tokens for two streams of
    /// one channel select the same single source. With no token the input is returned unfiltered;
    /// with no match ArgumentException is thrown.
    /// </summary>
    private static IEnumerable<DeviceEntity> FilterConfigurationEntitiesByTokens(
        IEnumerable<DeviceEntity> entities,
        string configToken,
        string profileToken)
    {
        if (string.IsNullOrEmpty(configToken) && string.IsNullOrEmpty(profileToken))
        {
            return entities;
        }
        var token = SelectToken(configToken, profileToken);
        var channelProfileTokenData = ChannelStreamToken.Parse(token);
        var filteredEntities = entities.Where(
                source => Guid.Parse(source.token) == channelProfileTokenData.ChannelId)
            .ToList();

        if (filteredEntities.Count == 0)
            throw new ArgumentException(string.Format("Can't find channel for given ConfigurationToken - {0}", token));
        return filteredEntities;
    }

    /// <summary>
    /// The configuration token wins when both are present: ("A", "B") gives "A", ("", "B") gives
    /// "B", and two null or empty values throw ArgumentException.
    /// </summary>
    private static string SelectToken(string configToken, string profileToken)
    {
        if (string.IsNullOrEmpty(configToken) && string.IsNullOrEmpty(profileToken))
        {
            throw new ArgumentException("Neither ConfigurationToken nor ProfileToken is specified");
        }

        if (!string.IsNullOrEmpty(configToken))
        {
            return configToken;
        }
        return profileToken;
    }

    /// <summary>
    /// The video converter receives the config reader; the audio one below does not.
    /// </summary>
    private VideoEncoder2Configuration GetVideoEncoderConfiguration(string configToken, string profileToken)
    {
        var targetToken = SelectToken(configToken, profileToken);
        var videoEncoderConfig = Media2Converter.ConvertVideoEncoderConfiguration(
            _baseMediaProvider.GetBaseVideoEncoderConfiguration(targetToken),
            _channelsConfigReader);
        return videoEncoderConfig;
    }

    private AudioEncoder2Configuration GetAudioEncoderConfiguration(string configToken, string profileToken)
    {
        var targetToken = SelectToken(configToken, profileToken);
        var audioEncoderConfig = Media2Converter.ConvertAudioEncoderConfiguration(
            _baseMediaProvider.GetBaseAudioEncoderConfiguration(targetToken));
        return audioEncoderConfig;
    }

    /// <summary>
    /// Capabilities are not reported; callers get NotSupportedException.
    /// </summary>
    public Capabilities2 GetServiceCapabilities()
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Profiles are derived from channel configuration, so creating, changing or deleting them is
    /// not offered; this member and the next three throw.
    /// </summary>
    public CreateProfileResponse CreateProfile(CreateProfileRequest request)
    {
        throw new NotSupportedException();
    }

    public AddConfigurationResponse AddConfiguration(AddConfigurationRequest request)
    {
        throw new NotSupportedException();
    }

    public RemoveConfigurationResponse RemoveConfiguration(RemoveConfigurationRequest request)
    {
        throw new NotSupportedException();
    }

    public void DeleteProfile(string Token)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Only video and audio source and encoder configurations are served; these four queries throw.
    /// </summary>
    public GetAnalyticsConfigurationsResponse GetAnalyticsConfigurations(GetAnalyticsConfigurationsRequest request)
    {
        throw new NotSupportedException();
    }

    public GetMetadataConfigurationsResponse1 GetMetadataConfigurations(GetMetadataConfigurationsRequest1 request)
    {
        throw new NotSupportedException();
    }

    public GetAudioOutputConfigurationsResponse1 GetAudioOutputConfigurations(GetAudioOutputConfigurationsRequest1 request)
    {
        throw new NotSupportedException();
    }

    public GetAudioDecoderConfigurationsResponse1 GetAudioDecoderConfigurations(GetAudioDecoderConfigurationsRequest1 request)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// The configuration setters throw, so the values returned by the getters cannot be changed
    /// through this service.
    /// </summary>
    public void SetVideoSourceConfiguration(VideoSourceConfiguration Configuration)
    {
        throw new NotSupportedException();
    }

    public void SetVideoEncoderConfiguration(VideoEncoder2Configuration Configuration)
    {
        throw new NotSupportedException();
    }

    public void SetAudioSourceConfiguration(AudioSourceConfiguration Configuration)
    {
        throw new NotSupportedException();
    }

    public void SetAudioEncoderConfiguration(AudioEncoder2Configuration Configuration)
    {
        throw new NotSupportedException();
    }

    public void SetMetadataConfiguration(MetadataConfiguration Configuration)
    {
        throw new NotSupportedException();
    }

    public void SetAudioOutputConfiguration(AudioOutputConfiguration Configuration)
    {
        throw new NotSupportedException();
    }

    public void SetAudioDecoderConfiguration(AudioDecoderConfiguration Configuration)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Options are offered only for video and audio sources and encoders; these three options
    /// queries throw.
    /// </summary>
    public MetadataConfigurationOptions GetMetadataConfigurationOptions(string ConfigurationToken, string ProfileToken)
    {
        throw new NotSupportedException();
    }

    public AudioOutputConfigurationOptions GetAudioOutputConfigurationOptions(string ConfigurationToken, string ProfileToken)
    {
        throw new NotSupportedException();
    }

    public GetAudioDecoderConfigurationOptionsResponse GetAudioDecoderConfigurationOptions(GetAudioDecoderConfigurationOptionsRequest request)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Encoder instance, multicast, synchronization point, snapshot and source-mode operations all
    /// throw NotSupportedException.
    /// </summary>
    public EncoderInstanceInfo GetVideoEncoderInstances(string ConfigurationToken)
    {
        throw new NotSupportedException();
    }

    public void StartMulticastStreaming(string ProfileToken)
    {
        throw new NotSupportedException();
    }

    public void StopMulticastStreaming(string ProfileToken)
    {
        throw new NotSupportedException();
    }

    public void SetSynchronizationPoint(string ProfileToken)
    {
        throw new NotSupportedException();
    }

    public GetSnapshotUriResponse GetSnapshotUri(GetSnapshotUriRequest request)
    {
        throw new NotSupportedException();
    }

    public GetVideoSourceModesResponse1 GetVideoSourceModes(GetVideoSourceModesRequest1 request)
    {
        throw new NotSupportedException();
    }

    public bool SetVideoSourceMode(string VideoSourceToken, string VideoSourceModeToken)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// OSD operations throw, reads and writes alike.
    /// </summary>
    public GetOSDsResponse1 GetOSDs(GetOSDsRequest1 request)
    {
        throw new NotSupportedException();
    }

    public OSDConfigurationOptions GetOSDOptions(string ConfigurationToken)
    {
        throw new NotSupportedException();
    }

    public void SetOSD(OSDConfiguration OSD)
    {
        throw new NotSupportedException();
    }

    public string CreateOSD(OSDConfiguration OSD)
    {
        throw new NotSupportedException();
    }

    public void DeleteOSD(string OSDToken)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Mask operations throw as well, through to the end of the class.
    /// </summary>
    public GetMasksResponse GetMasks(GetMasksRequest request)
    {
        throw new NotSupportedException();
    }

    public MaskOptions GetMaskOptions(string ConfigurationToken)
    {
        throw new NotSupportedException();
    }

    public void SetMask(Mask Mask)
    {
        throw new NotSupportedException();
    }

    public string CreateMask(Mask Mask)
    {
        throw new NotSupportedException();
    }

    public void DeleteMask(string Token)
    {
        throw new NotSupportedException();
    }
}
