/*
 * Builds the ONVIF schema objects the server returns for channels: media profiles, video and audio
 * configurations, receivers and analytics engine descriptions. Every per-channel object is keyed
 * by the same ChannelStreamToken. Its text form becomes the object token, and "{channel
 * name}_{stream name}" becomes the name, so a client can match configurations to their profile.
 * Video figures come from OnvifStreamStatisticsProvider per channel and stream type. Channel
 * selection and stream URIs come from OnvifCompatibilityService.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Gardalor.ClientServer.Onvif.ServiceReferences.Schema;
using Gardalor.ClientServer.Onvif.ServiceReferences.Receiver;
using Gardalor.Config;
using Gardalor.IpDevices.Util;

class OnvifObjectsGenerator
{
    private readonly OnvifStreamStatisticsProvider _streamStatisticsProvider;
    private readonly OnvifCompatibilityService _onvifCompatibilityService;

    public OnvifObjectsGenerator(
        OnvifStreamStatisticsProvider videoStreamResultionProvider,
        OnvifCompatibilityService onvifInformationProvider)
    {
        _streamStatisticsProvider = videoStreamResultionProvider;
        _onvifCompatibilityService = onvifInformationProvider;
    }

    public Profile GenerateProfile(SecChannel channelDefinition, ChannelStreamToken token)
    {
        VideoSourceConfiguration videoSourceConfig = GenerateVideoSourceConfiguration(channelDefinition, token);
        VideoEncoderConfiguration videoEncoderConfig = GenerateVideoEncoderConfiguration(channelDefinition, token);
        string name = GenerateProfileName(channelDefinition.Name, token);

        // An ONVIF profile with fixed set to true cannot be deleted by clients. fixedSpecified
        // must also be true for XmlSerializer to emit the optional attribute.
        Profile result = new Profile()
        {
            Name = name,
            token = token.ToString(),
            @fixed = true,
            fixedSpecified = true,
            VideoSourceConfiguration = videoSourceConfig,
            VideoEncoderConfiguration = videoEncoderConfig
        };

        // Audio configurations are attached only for channels with sound on, the same condition
        // under which the stream URI carries sound=on.
        if (channelDefinition.IsSoundOn)
        {
            AudioSourceConfiguration audioSourceConfig = GenerateAudioSourceConfiguration(channelDefinition, token);
            AudioEncoderConfiguration audioEncoderConfig = GenerateAudioEncoderConfiguration(channelDefinition, token);
            
            result.AudioSourceConfiguration = audioSourceConfig;
            result.AudioEncoderConfiguration = audioEncoderConfig;
        }

        return result;
    }

    public VideoSourceConfiguration GenerateVideoSourceConfiguration(SecChannel channelDefinition, ChannelStreamToken token)
    {
        // Converts the token's StreamTypes value into the IpDevices stream type that the
        // statistics provider is keyed by.
        Gardalor.IpDevices.ChannelStreamTypes streamType = token.StreamType.ToVideoChannelStreamType();
        Resolution resolution = _streamStatisticsProvider.GetResolution(channelDefinition.Id, streamType);

        IntRectangle bounds = new IntRectangle()
        {
            height = resolution.Height,
            width = resolution.Width
        };

        string name = GenerateProfileName(channelDefinition.Name, token);
        // SourceToken is the channel Guid, the same value the audio source uses, so both sources
        // point to one channel regardless of stream type.
        VideoSourceConfiguration result = new VideoSourceConfiguration()
        {
            Name = name,
            token = token.ToString(),
            SourceToken = channelDefinition.Id.ToString(),
            UseCount = 1,
            Bounds = bounds
        };

        return result;
    }

    public VideoEncoderConfiguration GenerateVideoEncoderConfiguration(SecChannel channelDefinition, ChannelStreamToken token)
    {
        Gardalor.IpDevices.ChannelStreamTypes streamType = token.StreamType.ToVideoChannelStreamType();

        // Each statistic is queried separately for the same channel and stream type. The key frame
        // interval is used below only when the encoding is H.264.
        Resolution resolution = _streamStatisticsProvider.GetResolution(channelDefinition.Id, streamType);
        int maximumTransferSpeedKbps = _streamStatisticsProvider.GetBitrateKbps(channelDefinition.Id, streamType);
        int keyFrameInterval = _streamStatisticsProvider.GetGovLength(channelDefinition.Id, streamType);
        int maximumFramerate = _streamStatisticsProvider.GetFrameRate(channelDefinition.Id, streamType);

        VideoResolution videoResolution = new VideoResolution()
        {
            Width = resolution.Width,
            Height = resolution.Height
        };

        VideoRateControl videoRateControl = new VideoRateControl()
        {
            BitrateLimit = maximumTransferSpeedKbps,
            EncodingInterval = 1, // each n frames of original framerate, so each frame
            FrameRateLimit = maximumFramerate
        };

        string name = GenerateProfileName(channelDefinition.Name, token);

        // Reads the format from the channel's stream settings for the token's own type. MJPEG is
        // reported as JPEG, and any other format as H.264.
        VideoEncoding videoEncoding = channelDefinition.StreamsSettings[token.StreamType].Parameters.StreamFormat == VideoStreamFormats.Mjpeg
                ? VideoEncoding.JPEG
                : VideoEncoding.H264;

        // SessionTimeout "PT0S" is an ISO 8601 duration of zero.
        VideoEncoderConfiguration result = new VideoEncoderConfiguration()
        {
            token = token.ToString(),
            Name = name,
            UseCount = 1,
            Resolution = videoResolution,
            Encoding = videoEncoding,
            Quality = 5,
            RateControl = videoRateControl,
            SessionTimeout = "PT0S",
            Multicast = new MulticastConfiguration()
            {
                Address = new IPAddress()
                {
                    IPv4Address = "0.0.0.0"
                }
            }
        };

        // Only H.264 encoders get an H264 block, so JPEG configurations carry no GovLength.
        if (videoEncoding == VideoEncoding.H264)
        {
            result.H264 = new H264Configuration()
            {
                GovLength = keyFrameInterval
            };
        }

        return result;
    }

    public AudioSourceConfiguration GenerateAudioSourceConfiguration(SecChannel channelDefinition, ChannelStreamToken token)
    {
        string name = GenerateProfileName(channelDefinition.Name, token);

        AudioSourceConfiguration audioSourceConfig = new AudioSourceConfiguration()
        {
            Name = name,
            token = token.ToString(),
            SourceToken = channelDefinition.Id.ToString(),
            UseCount = 1
        };

        return audioSourceConfig;
    }

    public AudioEncoderConfiguration GenerateAudioEncoderConfiguration(SecChannel channelDefinition, ChannelStreamToken token)
    {
        string name = GenerateProfileName(channelDefinition.Name, token);

        // These values are fixed rather than read from the channel. G.711 at 8000 samples per
        // second with 8 bits per sample gives 8000 × 8 = 64000 bit/s, matching a Bitrate of 64 in
        // kbit/s.
        AudioEncoderConfiguration audioEncoderConfig = new AudioEncoderConfiguration()
        {
            Name = name,
            token = token.ToString(),
            Encoding = AudioEncoding.G711,
            SampleRate = 8000,
            Bitrate = 64,
            UseCount = 1,
            SessionTimeout = "PT0S",
            Multicast = new MulticastConfiguration()
            {
                Address = new IPAddress()
                {
                    IPv4Address = "0.0.0.0"
                }
            }
        };

        return audioEncoderConfig;
    }

    public AnalyticsEngineInput GenerateAnalyticsEngineInput(SecChannel channelDefinition, ChannelStreamToken token)
    {
        // Reuses a full encoder configuration, so the input reports the same resolution, rate
        // limits and encoding as the profile with this token.
        VideoEncoderConfiguration videoEncoderConfiguration = GenerateVideoEncoderConfiguration(channelDefinition, token);

        string name = GenerateProfileName(channelDefinition.Name, token);
        string tokenString = token.ToString();

        AnalyticsEngineInput input = new AnalyticsEngineInput
        {
            token = tokenString,
            Name = name,
            UseCount = 1,
            VideoInput = videoEncoderConfiguration,
            SourceIdentification = new SourceIdentification
            {
                Name = channelDefinition.Name,
                Token = new []{ tokenString },
            }
        };

        return input;
    }

    public Receiver GenerateReceiver(string currentServerAddress, ChannelStreamToken receiverToken)
    {
        // BuildStreamUri throws InvalidOperationException when the RTSP server is disabled and
        // ArgumentException for an unknown channel. Neither is caught, so no receiver is produced
        // in those cases.
        string mediaUri = _onvifCompatibilityService.BuildStreamUri(currentServerAddress, receiverToken);

        Transport transport = new Transport()
        {
            Protocol = TransportProtocol.RTSP,
        };

        StreamSetup streamSetup = new StreamSetup()
        {
            Stream = StreamType.RTPUnicast,
            Transport = transport
        };

        // Describes RTP unicast over RTSP in AutoConnect mode, which tells the receiver to keep
        // itself connected to MediaUri.
        ReceiverConfiguration receiverConfiguration = new ReceiverConfiguration()
        {
            MediaUri = mediaUri,
            Mode = ReceiverMode.AutoConnect,
            StreamSetup = streamSetup
        };

        Receiver receiver = new Receiver()
        {
            Token = receiverToken.ToString(),
            Configuration = receiverConfiguration
        };

        return receiver;
    }

    public AnalyticsEngineControl GenerateAnalyticsEngineControl(Guid analyticId)
    {
        // Only enabled, ONVIF-compatible channels with this analytic attached contribute. Each one
        // is addressed by its analysis stream type. Example: two such channels give two tokens and
        // UseCount 2, and none gives an empty array and UseCount 0.
        var channelDefinitions = _onvifCompatibilityService.GetOnvifCompatibleSecChannels().Where(channel => channel.AttachedAnalysts.Contains(analyticId));
        var inputTokens = new List<string>();
        foreach (var channel in channelDefinitions)
        {
            var inputToken = new ChannelStreamToken(channel.Id, channel.AnalyseStreamType);
            inputTokens.Add(inputToken.ToString());
        }
        var tokens = inputTokens.ToArray();
        string analyticsIdString = analyticId.ToString();
        Config subscription = new Config() { Name = $"{analyticsIdString}_Subscription" };
        // The same token array serves as both InputToken and ReceiverToken. The analytic id string
        // is reused as the control, engine and engine config token.
        return new AnalyticsEngineControl() {
            token = analyticsIdString,
            Name = "Engine_Control",
            UseCount = tokens.Length,
            EngineToken = analyticsIdString,
            InputToken = tokens,
            EngineConfigToken = analyticsIdString,
            ReceiverToken = tokens,
            Subscription = subscription,
            Mode = ModeOfOperation.Active
        };
    }

    public AnalyticsEngine GenerateAnalyticsEngine(Guid analyticId)
    {
        // Counted with the same filter as GenerateAnalyticsEngineControl, so UseCount agrees with
        // that control's token count as long as the configuration does not change between the two
        // calls.
        int tokenCount = _onvifCompatibilityService.GetOnvifCompatibleSecChannels().Count(channel =>
            channel.AttachedAnalysts.Contains(analyticId));
        // The title is looked up among allowed engines first, then among preprocessors. An id
        // found in neither keeps "unknownAnalytics".
        string engineName = "unknownAnalytics";
        if (AnalystSource.GetEnumerations().AllowedEngines.ContainsKey(analyticId))
        {
            engineName = AnalystSource.GetEnumerations().AllowedEngines[analyticId].Title;
        }else if (AnalystSource.GetEnumerations().AllowedPreprocessors.ContainsKey(analyticId))
        {
            engineName = AnalystSource.GetEnumerations().AllowedPreprocessors[analyticId].Title;
        }
        string analyticsIdString = analyticId.ToString();
        Config inputInfo = new Config() { Name = $"{analyticsIdString}_InputInfo" };
        AnalyticsEngineInputInfo inputInfoCfg = new AnalyticsEngineInputInfo()
        {
            InputInfo = inputInfo
        };
        // The configuration token equals the analytic id string, matching the EngineConfigToken
        // set by GenerateAnalyticsEngineControl.
        VideoAnalyticsConfiguration videoAnalyticsConfiguration =
            GenerateVideoAnalyticsConfiguration(analyticsIdString);
        EngineConfiguration engineConfiguration = new EngineConfiguration()
        {
            VideoAnalyticsConfiguration = videoAnalyticsConfiguration,
            AnalyticsEngineInputInfo = inputInfoCfg 
        };
        AnalyticsDeviceEngineConfiguration engineCfg = new AnalyticsDeviceEngineConfiguration()
        {
            EngineConfiguration = new[] { engineConfiguration }
        };
        return new AnalyticsEngine()
        {
            token = analyticsIdString,
            Name = engineName,
            UseCount = tokenCount,
            AnalyticsEngineConfiguration = engineCfg
        };
    }

    public VideoAnalyticsConfiguration GenerateVideoAnalyticsConfiguration(string configurationToken)
    {
        return new VideoAnalyticsConfiguration()
        {
            token = configurationToken,
            Name = $"{configurationToken}_VideoAnalyticsConfig",
            UseCount = 1,
        };
    }

    /// <summary>
    /// Example: a channel named "Gate" with an Extra2 token gives "Gate_secondalt". An unsupported
    /// stream type throws ArgumentException from StreamTypeName.
    /// </summary>
    private static string GenerateProfileName(string channelName, ChannelStreamToken token)
    {
        string rtspStreamType = ChannelStreamToken.StreamTypeName(token.StreamType);
        return $"{channelName}_{rtspStreamType}";
    }
}
