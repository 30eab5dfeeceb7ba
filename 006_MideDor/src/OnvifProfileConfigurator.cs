using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Basic.Protocols.RtspRtp.Rtsp;
using Basic.Utils.Network;
using MideDor.DevCon.Onvif.Exceptions;
using MideDor.OnvifMedia2;
using Gardalor.ClientServer.Onvif.ServiceReferences.Media2;
using Gardalor.ClientServer.Onvif.ServiceReferences.Schema;

internal class OnvifProfileConfigurator : OnvifClient
{
    /// <summary>
    /// Connection types are mapped to Media2 stream protocol names. TCP and UDP map to different
    /// names, and both HTTP variants map to "RtspOverHttp".
    /// </summary>
    private static readonly Dictionary<ConnectionType, string> ConnectionProtocolMap =
        new Dictionary<ConnectionType, string>
        {
            {ConnectionType.Tcp, "RtspUnicast"},
            {ConnectionType.Udp, "RTSP"}, // RTSP should be selected instead of UDP
            {ConnectionType.Http, "RtspOverHttp"},
            {ConnectionType.Https, "RtspOverHttp"} // No such protocol exists in Onvif standard, but we just don't want to break anything
        };

    // Camera encoder names may not have '.' so we need to map them to the known ones
    private static readonly Dictionary<VideoStreamFormats, string> VideoEncodingMap = new Dictionary
        <VideoStreamFormats, string>
    {
        { VideoStreamFormats.H264, "H264"},
        { VideoStreamFormats.H265, "H265"}
    };

    /// <summary>
    /// Throws KeyNotFoundException for stream formats other than H264 and H265.
    /// </summary>
    private string VideoEncoding => VideoEncodingMap[CurrentStreamParameters.StreamFormat];

    public OnvifProfileConfigurator(ConnectionParameters conParams, SubStreamParameters[] subParams, bool isAlternativeStream, bool isUsingOnlyExternalPort)
        : base(conParams, subParams, isAlternativeStream, isUsingOnlyExternalPort)
    { }

    public override void LoadCapabilities()
    {
        // Check that the connection is established
        base.LoadCapabilities();
        
        // Call Onvif Profile S methods to check if the media service has different port
        ResolveMedia2Path();
    }

    public override void Connect(ConnectionType connectionType)
    {
        // First, ensure that we're connected
        LoadCapabilities();
        // The profile must be set up first, because the stream URI is requested for that profile's
        // token.
        MediaProfile mediaProfile = PrepareProfile(); // Install profile

        GetRtspUri(connectionType, mediaProfile); // Get RTSP uri for the profile
    }

    /// <summary>
    /// Only this stream type's cached tokens are cleared, and the other substream keeps its own.
    /// </summary>
    public override void ResetStreamCache()
    {
        // Clear the cached tokens from any substreams for this stream type
        GetProfileTokenCache()[CurrentStreamParameters.StreamType] = null;
        GetAltProfileTokenCache()[CurrentStreamParameters.StreamType] = null;
    }

    /// <summary>
    /// Gets media profiles for current channel
    /// </summary>
    /// <returns>Returns all the media profiles as <see cref="MediaProfile"/> in <see cref="List{T}"/> for current Onvif channel</returns>
    public override List<INamedItem> GetProfiles()
    {
        return GetProfiles(null);
    }

    /// <summary>Nothing is held between requests (each opens its own Media2 client), as in OnvifStreamProvider.</summary>
    public override void Disconnect()
    {
    }

    /// <summary>The Media2 service reports no detection rules, as the media (profile S) one.</summary>
    public override List<INamedItem> GetDetectionRules()
    {
        return new List<INamedItem>();
    }

    #region ResolutionHelpers
    private static int CalcResolutionRatingForMainStream(VideoEncoder2Configuration videoEncoder)
    {
        // The main stream rates by pixel count, e.g. 1920x1080 gives 2073600. Higher values are
        // preferred.
        return videoEncoder.Resolution.Width * videoEncoder.Resolution.Height;
    }

    private static int CalcResolutionRatingForAlternativeStream(VideoEncoder2Configuration videoEncoder)
    {
        return DistanceSquaredFromCenter(videoEncoder.Resolution.Width, videoEncoder.Resolution.Height);
    }

    private static int GetResolutionDelta(VideoResolution2 currentResolution, VideoResolution2 targetResolution)
    {
        return Math.Abs(currentResolution.Width - targetResolution.Width) +
               Math.Abs(currentResolution.Height - targetResolution.Height);
    }

    private static VideoResolution2 GetClosestResolution(IEnumerable<VideoResolution2> availableResolutions,
        VideoResolution2 resolutionWeNeed)
    {
        // Closeness is the sum of the width and height differences. When 1280x720 is wanted,
        // 1920x1080 scores 640+360=1000 and 640x480 scores 640+240=880, so 640x480 is chosen. An
        // empty list yields null.
        var ordered = availableResolutions.OrderBy(res => GetResolutionDelta(res, resolutionWeNeed));

        return ordered.FirstOrDefault();
    }
    #endregion

    #region Profiles

    private List<INamedItem> GetProfiles(string[] providedTokens)
    {
        var profilesFromDevice = new List<INamedItem>();
        // If the call fails, the error is logged and an empty list is returned instead of
        // throwing.
        if (!RequestExecutor.ExecuteWithRetry(_ =>
        {
            using (var serviceProxy = _.CreateMedia2Client())
            {
                var profilesFromDev = serviceProxy.GetProfiles(null, providedTokens);

                if (profilesFromDev != null)
                    profilesFromDevice.AddRange(profilesFromDev);
            }
        }))
        {
            Logger.LogError("Failed to get profiles from device");
        }

        return profilesFromDevice;
    }

    private MediaProfile PrepareProfile()
    {
        // Check if camera has profiles that match the current stream configuration.
        // If we don't find such profile, try to configure existing profile to match the current configuration
        // or add a new profile.
        // Finally, if everything is broken, just throw exception.

        // Before doing anything we need to reset the cached tokens because we're no longer sure that they're valid.
        GetProfileTokenCache()[CurrentStreamParameters.StreamType] = null;
        GetAltProfileTokenCache()[CurrentStreamParameters.StreamType] = null;

        // Getting the profile for current stream from camera or a newly created one that suites current needs
        var mediaProfile = GetSuitableProfile();

        // A profile exists, cache its tokens
        GetProfileTokenCache()[CurrentStreamParameters.StreamType] = mediaProfile.token;
        GetAltProfileTokenCache()[CurrentStreamParameters.StreamType] = mediaProfile.Configurations.VideoEncoder.token;

        // Getting options for configured encoder because we need to know its properties
        VideoEncoder2ConfigurationOptions encoderOptions = null;
        RequestExecutor.ExecuteWithRetry(_ =>
        {
            using (var serviceProxy = _.CreateMedia2Client())
            {
                // If the call fails, the options stay null.
                encoderOptions = serviceProxy.GetVideoEncoderConfigurationOptions(mediaProfile.Configurations.VideoEncoder.token, null).FirstOrDefault();
            }
        });

        // Configure the profile to use correct encoder (add proper encoder, modify current one, etc)
        ConfigureVideoEncoding(mediaProfile, encoderOptions);

        // Configure Audio (if supported)
        ConfigureAudioToCurrentProfile(mediaProfile);
        return mediaProfile;
    }

    private MediaProfile GetSuitableProfile()
    {
        // First, getting a list of profiles that refer to the selected 'channel' (i.e. configured VideoSource)
        var requiredTokens = new List<string>{"VideoEncoder", "VideoSource"};

        if (ConParams.IsSoundOn)
            requiredTokens.Add("AudioEncoder");
        var onvifChannel = GetOnvifChannelNumberFromDeviceToken();
        // The user's channel number is 1-based, while the token list is 0-based. A single-channel
        // device always uses the first video source.
        var channelNum = ConParams.IsMultiChannelServer ? ConParams.ChannelNum - 1 : 0;
        // If the video source query failed, the list is empty, so any channel ends here with an
        // exception.
        if (onvifChannel.Length <= channelNum)
            throw new OnvifException($"Selected channel number {channelNum + 1} exceeds the maximum number of channels on the device");
        var videoSourceId = onvifChannel[channelNum];
        // The array names the configuration types the camera should include in each returned
        // profile. Audio is requested only when sound is on.
        List<MediaProfile> channelProfiles = GetProfiles(requiredTokens.ToArray())
            .Cast<MediaProfile>()
            .Where(profile => profile.Configurations?.VideoSource?.SourceToken == videoSourceId)
            .ToList();

        // A profile named by the user is taken as it is, without checking its encoding. Encoding
        // and resolution are adjusted later in PrepareProfile.
        if (!CurrentStreamParameters.IsUsingCamProfileSetting)
        {
            var selectedProfile = channelProfiles.FirstOrDefault(p => p.Name == CurrentStreamParameters.Profile);
            if (selectedProfile != null)
            {
                return selectedProfile;
            }
        }

        // The order of preference is a named profile, then the best existing profile with the
        // right encoding, then our own profile (created if needed).
        var mostSuitableProfile = GetMostSuitableProfile(channelProfiles);
        if (mostSuitableProfile != null)
        {
            return mostSuitableProfile;
        }

        var configuredProfile = ConfigureOrMakeNewMcProfile(channelProfiles, videoSourceId);
        if (configuredProfile != null)
        {
            return configuredProfile;
        }

        throw new OnvifException("Failed to get or configure profile with chosen video format");
    }

    // Returns video source IDs
    private string[] GetOnvifChannelNumberFromDeviceToken()
    {
        // The list starts empty so that a failed query gives a list of length zero, not null.
        string[] availableChannelTokens = new string[0];

        RequestExecutor.ExecuteWithRetry(_ =>
        {
            using (var serviceProxy = _.CreateMedia2Client())
            {
                var videoSourceConfigurationOptions = serviceProxy.GetVideoSourceConfigurationOptions(null, null);
                availableChannelTokens = videoSourceConfigurationOptions.VideoSourceTokensAvailable;
            }
        });

        return availableChannelTokens;
    }

    // Selects a profile from 'profiles' that has the desired encoding and is not used by the other substream.
    // Channel is already determined. We only have to worry about resolution here
    // 1. Choose profiles with desired encoding
    // 2. Main stream: pick the one with the largest resolution, alternative stream: the one with the lowest rating
    private MediaProfile GetMostSuitableProfile(IEnumerable<MediaProfile> profiles)
    {
        // The other substream's profile is excluded, so the two streams do not share one profile.
        var otherSubStreamToken = GetProfileTokenCache()[OtherSubStreamParameters.StreamType];

        var ownProfiles = profiles
                       .Where(ContainsCurrentVideoEncoding)
                       .Where(p => p.token != otherSubStreamToken);


        // The main stream takes the highest rating. The alternative stream takes the lowest rating
        // from its own formula.
        return CurrentStreamParameters.StreamType == StreamTypes.MainStream
            ? ownProfiles.OrderByDescending(p => CalcResolutionRatingForMainStream(p.Configurations?.VideoEncoder)).FirstOrDefault()
            : ownProfiles.OrderBy(p => CalcResolutionRatingForAlternativeStream(p.Configurations?.VideoEncoder)).FirstOrDefault();
    }

    private bool ContainsCurrentVideoEncoding(MediaProfile profile)
    {
        return profile?.Configurations?.VideoEncoder?.Encoding == VideoEncoding;
    }

    // Ensures that the profile contains properly configured VideoEncoder and has desired VideoSource.
    // VideoSource and VideoEncoder are sources of... well, obviously video. VideoSource describes hardware placements for concrete stream
    // (i.e. output resolution of the matrix that is used in the camera, cropping options, etc), VideoEncoder - output video format (H264, H265, etc),
    // resolution and quality setup, etc.
    // Note, that VideoEncoder and VideoSource setup is very limited (if at all) on some cameras. I.e. in the worst case scenario it
    // can contain 2 entries (differently configured encoding for both main and alternative streams)
    private MediaProfile ConfigureOrMakeNewMcProfile(IEnumerable<MediaProfile> profiles, string videoSourceToken)
    {
        // Look for our own profile among the profiles of the channel
        var profileName = MediaProfileName;
        if (ConParams.IsMultiChannelServer)
            profileName += ConParams.ChannelNum;

        // Our profile is found by name: the prefix, plus the channel number on a multi-channel
        // server.
        var suitableProfile = profiles.FirstOrDefault(p => p.Name == profileName);

        var closestFreeEncoder = GetClosestFreeEncoder();
        // A free encoder is required even when our profile exists, because it may be installed
        // below. The method throws before any profile is created.
        if (closestFreeEncoder == null)
            throw new OnvifException("Failed to get free encoders to create a new profile.");

        // We didn't find our profile, create a new one
        if (suitableProfile == null)
            suitableProfile = AddProfile(profileName, closestFreeEncoder, videoSourceToken);

        if (suitableProfile.Configurations == null)
            suitableProfile.Configurations = new ConfigurationSet();

        // Our existing profile is reused, and its encoder is swapped only when the encoding
        // differs.
        if (!ContainsCurrentVideoEncoding(suitableProfile))
        {
            if (!TryInstallConfigToProfile(suitableProfile, closestFreeEncoder, "VideoEncoder"))
                return null;
            suitableProfile.Configurations.VideoEncoder = closestFreeEncoder;
        }

            return suitableProfile;
    }

    // Gets a VideoEncoder configuration from the 'GetVideoEncoderConfigurations'
    // that has encoding equal to 'VideoEncoding' and the best suited for current needs.
    // Note, that we don't check if the currently installed configuration matches these needs. We just need any.
    private VideoEncoder2Configuration GetClosestFreeEncoder()
    {
        // Querying for video encoder is quite tricky. Assume, we have three cameras: A, B, and C.
        // Each has the following configurations:
            // A: H264: 720p, VGA, MJPEG: CIF,
            //          ALT H264: VGA, MJPEG: CIF
            // B: H264: 1080p, VGA; MJPEG: QVGA; H265: 720p
            //          ALT H264: VGA; MJPEG: QVGA; H265: VGA
            // C: H264: 1080p, H265: 1080p, JPEG: QVGA
            //          ALT H264: VGA; H265: VGA,; JPEG: QVGA

        // Camera A: Main: only H264; Alt: no restrictions. 
        //  - Assume we need main H264 720p. This is ok, as it's only one H264 encoder and it fit our needs.
        //  - Assume we need alt H265 VGA. There's no free H264 encoders for alt, so we go in and strip down main stream resolution. So, we end up with main: VGA; Alt: tries to configure itself on VGA
        //    This won't work! ALT can configure itself only to ALT H.264 configuration which is VGA, MJPEG: CIF. Hence, we need to search for H2645 VGA AGAIN.
        //    If it's not found, we configure ourselves to ALT H2645 config.
        // Camera B: Main: differs by encoding; Alt: No restrictions
        //  - Assume we need main H265. We simply query for all configurations
        //  - Assume we need alternative H264. If we've chosen main H265, we will get alt H264 which is good
        //  - Assume we need alternative MJPEG. If we've picked main H264 we need alt MJPEG which is still possible.
        // Camera C: Main: H264 or H265; Alt: H264, H265, JPEG
        //  - Assume we need main H265, alt H265. This one is ok as we will get H265 configurations for both
        //  - Assume we need main H264 and alt H265, then we will get: main H264 1080p; Alt H265 VGA
        //  - Assume we need main H264, alt MJPEG, then we will get: main H264 1080p; alt MJPEG QVGA
        
        // Hence, we first have to try getting the encoding that we need (in most cases it should work)
        // then get any encoding and choose main or alt depending on which one we don't already have (horrible, isn't it?)

        var currentStreamType = CurrentStreamParameters.StreamType;
        // Only encoders with the current encoding are considered. If the camera has none, the
        // result is null.
        var configs = GetAllVideoEncoderConfigurations()
                     .Where(encoder => encoder.Encoding == VideoEncoding);

        // Sort by current stream type
        var orderedConfigurations = currentStreamType == StreamTypes.MainStream
            ? configs.OrderByDescending(CalcResolutionRatingForMainStream).ToList()
            : configs.OrderBy(CalcResolutionRatingForAlternativeStream).ToList();

        var otherSubStreamToken = GetAltProfileTokenCache()[OtherSubStreamParameters.StreamType];

        // Try our best to get different encoders for both substreams. Such encoders may not be available, so pick the first one we get in this case
        var res = orderedConfigurations.FirstOrDefault(encoder => encoder.token != otherSubStreamToken) ??
                              orderedConfigurations.FirstOrDefault();

        // What if we don't get anything because current encoding is not supported??
        return res;
    }

    private IEnumerable<VideoEncoder2Configuration> GetAllVideoEncoderConfigurations()
    {
        VideoEncoder2Configuration[] configs = null;
        var success = RequestExecutor.ExecuteWithRetry(_ =>
        {
            using (var serviceProxy = _.CreateMedia2Client())
            {
                configs = serviceProxy.GetVideoEncoderConfigurations(null, null);
            }
        });

        // Failure or an empty answer both give an empty array, never null, so callers can chain
        // LINQ calls directly.
        if (success && configs != null && configs.Length > 0)
            return configs;

        Logger.LogError("Failed to get video encoder");
        return new VideoEncoder2Configuration[0];
    }

    /// <summary>
    /// Tries to add the profile. The profile will be empty so manual configuration is required with separate requests
    /// </summary>
    /// <param name="profileName">The profile name</param>
    /// <param name="encoder">The encoder setup</param>
    /// <param name="videoSourceToken">The videoSource token</param>
    /// <returns>The created profile</returns>
    private MediaProfile AddProfile(string profileName, VideoEncoder2Configuration encoder, string videoSourceToken)
    {
        var token = string.Empty;

        var addingProfilesSucceeded = RequestExecutor.ExecuteWithRetry(_ =>
        {
            using (var serviceProxy = _.CreateMedia2Client())
            {
                // First throws when no source configuration has the given source token.
                var source = serviceProxy.GetVideoSourceConfigurations(null,
                    null).First(config => config.SourceToken == videoSourceToken);

                token = serviceProxy.CreateProfile(profileName, new ConfigurationRef[]
                {
                    new ConfigurationRef
                    {
                        Token = encoder.token,
                        Type = "VideoEncoder"
                    },
                    new ConfigurationRef
                    {
                        Token = source.token,
                        Type = "VideoSource"
                    },
                });
            }
        });

        if (!addingProfilesSucceeded)
            throw new OnvifException("Failed to create a profile and there are no ready profiles on the camera");

        // The returned profile is built locally. Its configuration set holds only the encoder, not
        // the video source, and not what the camera would report.
        var newProfile = new MediaProfile
        {
            Name = profileName, 
            token = token,
            Configurations = new ConfigurationSet
            {
                VideoEncoder = encoder
            }
        };

        return newProfile;
    }

    private void ConfigureVideoEncoding(MediaProfile mediaProfile, VideoEncoder2ConfigurationOptions encoderOptions)
    {
        var encoder = mediaProfile.Configurations.VideoEncoder;
        var changed = false;

        // In case of main stream we fall back to 1080p, in case of alternative stream - to VGA
        // If camera doesn't support resolution we choose the closest
        var desiredResolution = GetDesiredResolution(encoderOptions);
        if (desiredResolution.Width != encoder.Resolution.Width ||
            desiredResolution.Height != encoder.Resolution.Height)
        {
            changed = true;
            encoder.Resolution = desiredResolution;
        }

        if (!CurrentStreamParameters.IsUsingCamFrameRateSetting)
        {
            var desiredFps = CurrentStreamParameters.OnvifSubParameters?.FrameRateRange?.Max ?? CurrentStreamParameters.LiveFrameRate;
            // The camera's limit is truncated to int before the comparison, so fractional limits
            // compare by their whole part.
            if (desiredFps != (int) encoder.RateControl.FrameRateLimit)
            {
                changed = true;
                encoder.RateControl.FrameRateLimit = desiredFps;
                // Whenever the frame rate is set, the encoder is also asked to guarantee it.
                encoder.GuaranteedFrameRate = true;
            }
        }

        if (!CurrentStreamParameters.IsUsingCamCompressionSetting && encoderOptions?.QualityRange != null)
        {
            // Probably quality is different from the compression level.
            // Compression levels is reversed scale: the larger the value, the lower is image quality, and vice versa.
            var actualLevel = CurrentStreamParameters.CompressionRange.MaxValue - CurrentStreamParameters.CompressionLevel
                                    + CurrentStreamParameters.CompressionRange.MinValue;

            var cameraQualityRage = encoderOptions.QualityRange;
            var cameraQuality = RangeMapper2.ToTarget(actualLevel,
                CurrentStreamParameters.CompressionRange.MinValue,
                CurrentStreamParameters.CompressionRange.MaxValue,
                cameraQualityRage.Min, cameraQualityRage.Max);

            // Tolerance for the quality is 1 because camera may round it with its own formulas
            if (Math.Abs(encoder.Quality - cameraQuality) > 1.0)
            {
                changed = true;
                encoder.Quality = (float) cameraQuality;
            }
        }

        // Nothing changed
        if (!changed)
            return;

        // Edge case: if we're modifying the encoder and it is the one used by the other substream,
        // we have to assign a new encoder to our profile before changing it.
        var encoders = GetAltProfileTokenCache();
        var otherSubStreamToken = encoders[OtherSubStreamParameters.StreamType];

        // The other substream may be using this same encoder. In that case the profile is moved to
        // another encoder before the new settings are written, so the other stream's settings are
        // left as they are.
        if (encoder.token == otherSubStreamToken && HasOtherSubParams)
        {
            var substream = GetClosestFreeEncoder();
            var canGetSubstreamEncoder = substream != null && !string.IsNullOrEmpty(substream.token);

            var substreamSetResult = false;
            if (canGetSubstreamEncoder)
            {
                // The token is replaced on the configuration object that was just edited. The new
                // resolution, frame rate and quality are therefore written to the new encoder, not
                // the shared one.
                encoder.token = substream.token;
                substreamSetResult = TryInstallConfigToProfile(mediaProfile, encoder, "VideoEncoder");
            }

            if (substreamSetResult)
                encoders[CurrentStreamParameters.StreamType] = encoder.token;
            else
            {
                Logger.LogError("This encoder is used by another profile and there are no free encoders on the camera, skip the configuration");
                // Returning here writes nothing, so the shared encoder keeps its current settings.
                return;
            }
        }

        var setEncoderResult = RequestExecutor.ExecuteWithRetry(_ =>
        {
            using (var serviceProxy = _.CreateMedia2Client())
            {
                serviceProxy.SetVideoEncoderConfiguration(encoder);
            }
        });

        if (!setEncoderResult)
            Logger.LogError("Failed to set additional video configuration parameters");
    }

    private VideoResolution2 GetDesiredResolution(VideoEncoder2ConfigurationOptions encoderOptions)
    {
        // Fallback
        var desiredResolution = CurrentStreamParameters.StreamType == StreamTypes.MainStream
            ? new VideoResolution2
            {
                Width = 1920,
                Height = 1080
            }
            : new VideoResolution2
            {
                Width = 640,
                Height = 480
            };

        // With the camera's own resolution setting, the fixed fallback is returned unchanged:
        // 1920x1080 for the main stream, 640x480 otherwise.
        if (CurrentStreamParameters.IsUsingCamResolutionSetting)
            return desiredResolution;

        // Without ONVIF substream parameters, the stream's general VideoResolution is used.
        var desiredWidth = CurrentStreamParameters.OnvifSubParameters?.Resolution.Wdith ?? CurrentStreamParameters.VideoResolution.Width;
        var desiredHeight = CurrentStreamParameters.OnvifSubParameters?.Resolution.Height ?? CurrentStreamParameters.VideoResolution.Height;
        var currentResolution = new VideoResolution2
        {
            Width = desiredWidth,
            Height = desiredHeight
        };

        // The camera's list is searched, so only a resolution the encoder reports as available is
        // sent.
        desiredResolution = GetClosestResolution(encoderOptions?.ResolutionsAvailable ?? Enumerable.Empty<VideoResolution2>(), currentResolution)
                            ?? desiredResolution;
        return desiredResolution;
    }

    /// <summary>
    /// Finds AudioSource to ensure that the profile has audio input.
    /// Then tries to find and configure audio_encoder setting.
    /// If the profile doesn't have them, adds relevant audio source and encoder
    /// </summary>
    /// <param name="mediaProfile">The media profile</param>
    private void ConfigureAudioToCurrentProfile(MediaProfile mediaProfile)
    {
        if (!ConParams.IsSoundOn)
            return;

        if (mediaProfile.Configurations.AudioEncoder != null)
            return;

        // An audio source is added only when the profile lacks one. If adding it fails, no encoder
        // is attempted.
        if (mediaProfile.Configurations.AudioSource == null && !SetAudioSourceToProfile(mediaProfile))
        {
            Logger.LogError("Failed to set audio source to the profile, the camera may not support audio streaming");
            return;
        }

        // Finding a relevant audio encoder in the camera's context and trying to attach it to the profile
        // For the sake of simplicity just pick the first one that can be installed
        var configs = GetAllAudioEncoderConfigurations();

        if (configs == null || configs.Length == 0)
        {
            Logger.LogError("Failed to get audio configurations, the camera may not support audio streaming");
            return;
        }

        // The first encoder configuration the camera accepts is kept. The rest are not tried after
        // that.
        foreach (var encoderConfig in configs)
        {
            if (TryInstallConfigToProfile(mediaProfile, encoderConfig, "AudioEncoder"))
            {
                mediaProfile.Configurations.AudioEncoder = encoderConfig;
                break;
            }
        }

        if (mediaProfile.Configurations.AudioEncoder == null)
            Logger.LogError("Failed to set audio configurations to the profile, the camera may not support configuring");
    }

    private bool SetAudioSourceToProfile(MediaProfile mediaProfile)
    {
        // For the sake of simplicity just pick the first available
        var sourceConfigs = GetAllAudioSourceConfigurations();

        if (sourceConfigs == null || sourceConfigs.Length == 0)
        {
            Logger.LogError("Failed to get audio sources, the camera may not support audio streaming");
            return false;
        }

        AudioSourceConfiguration sourceConfig;
        if (ConParams.IsMultiChannelServer)
        {
            // It seems that source token for audio source is just a string of channel number of the server. Pick the proper one.
            var index = ConnectionHelper.GetChannelNumberThatStartsFromZero(ConParams);
            // On a multi-channel server, the source token is compared with the 0-based channel
            // number as text, e.g. "0" for channel 1.
            var matches = sourceConfigs.Where(x => x.SourceToken == index.ToString()).ToList();
            if (matches.Count == 0)
            {
                Logger.LogError("Can't match the audio configuration to the specified channel");
                return false;
            }

            sourceConfig = matches.First();
        }
        else
        {
            // A single-channel device takes the first audio source.
            sourceConfig = sourceConfigs.First();
        }

        return TryInstallConfigToProfile(mediaProfile, sourceConfig, "AudioSource");
    }

    private AudioSourceConfiguration[] GetAllAudioSourceConfigurations()
    {
        AudioSourceConfiguration[] configs = null;
        RequestExecutor.ExecuteWithRetry(_ =>
        {
            using (var serviceProxy = _.CreateMedia2Client())
            {
                configs = serviceProxy.GetAudioSourceConfigurations(null, null);
            }
        });

        return configs;
    }

    private AudioEncoder2Configuration[] GetAllAudioEncoderConfigurations()
    {
        AudioEncoder2Configuration[] configs = null;
        RequestExecutor.ExecuteWithRetry(_ =>
        {
            using (var serviceProxy = _.CreateMedia2Client())
            {
                configs = serviceProxy.GetAudioEncoderConfigurations(null, null);
            }
        });

        return configs;
    }

    private bool TryInstallConfigToProfile(MediaProfile profile, ConfigurationEntity config, string type)
    {
        var installConfigResult = RequestExecutor.ExecuteWithRetry(_ =>
        {
            using (var serviceProxy = _.CreateMedia2Client())
            {
                // The profile name is passed as null, so only the configuration list is sent and
                // the name is kept.
                serviceProxy.AddConfiguration(profile.token, null, new ConfigurationRef[]
                {
                    new ConfigurationRef
                    {
                        Token = config.token,
                        Type = type
                    }
                });
            }
        });

        if (!installConfigResult)
            Logger.LogError($"Failed to set configuration to the profile {profile.token}");

        return installConfigResult;
    }
    #endregion



    // RTSP uri is required. Note that uri can change if we change configuration parameters
    private void GetRtspUri(ConnectionType connectionType, MediaProfile mediaProfile)
    {
        // A connection type missing from the map uses the UDP entry ("RTSP"). A secure connection
        // then overrides either choice with the HTTPS entry.
        if (!ConnectionProtocolMap.TryGetValue(connectionType, out var protocol))
            protocol = ConnectionProtocolMap[ConnectionType.Udp];

        if (ConnectionHelper.IsSecureConnectionEnabled(ConParams))
            protocol = ConnectionProtocolMap[ConnectionType.Https];

        var streamUri = string.Empty;

        var success = RequestExecutor.ExecuteWithRetry(_ =>
        {
            using (var serviceProxy = _.CreateMedia2Client())
            {
                // The URI is requested after the profile is configured because changing the
                // encoder can change the URI the camera returns.
                streamUri = serviceProxy.GetStreamUri(protocol, mediaProfile.token);
            }
        });

        if (!success || String.IsNullOrWhiteSpace(streamUri))
            throw new OnvifException(
                $"Failed to get media path for the given profile: {mediaProfile.token}"
                 );
        var mediaPath = streamUri.Substring("rtsp://".Length);
        StreamPath = NetworkAddressHelper.GetAddressPart(mediaPath, AddressPart.MediaPath, mediaPath);
        var port = NetworkAddressHelper.GetAddressPart(mediaPath, AddressPart.Port, "");
        // When the URI carries no port that parses as a number, the port falls back to the
        // configured ONVIF port, not to a fixed RTSP default.
        Port = int.TryParse(port, out var tempPort) ? tempPort : OnvifCameraBase.GetOnvifPort(ConParams, UsingOnlyExternalPort);

        Logger.Log($"mediaPath={mediaPath} onvifStreamInfo.rtspMediaPath={StreamPath}");
    }
}
