/*
 * Maps ONVIF media profiles and encoder configurations to their Media2 forms, and builds Media2
 * option sets from them. A profile's video encoder token is parsed to find its channel and stream
 * in the channel configuration, and that stream's format, not the configuration's own fields,
 * picks the encoding name. Audio parts are carried over only when the profile has an audio
 * encoder. The option builders turn one configuration into ranges and lists holding just its
 * current values, so clients are offered nothing but what is already set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.ClientServer.Onvif.ServiceReferences.Media2;
using Gardalor.ClientServer.Onvif.ServiceReferences.Schema;
using Gardalor.Config;

// ReSharper disable once CheckNamespace
internal static class Media2Converter
{
    #region Public Static Methods

    /// <exception cref="ArgumentException">Can't find channel for given token</exception>
    public static List<MediaProfile> ConvertProfilesToMediaProfiles(List<Profile> profiles, IChannelsConfigReader channelsConfigReader)
    {
        // One media profile per input profile, in input order; a token whose channel is missing
        // aborts the whole list with ArgumentException.
        var mediaProfiles = new List<MediaProfile>();
        foreach (var profile in profiles)
        {
            var mediaProfile = ConvertProfileToMediaProfile(profile, channelsConfigReader);
            mediaProfiles.Add(mediaProfile);
        }

        return mediaProfiles;
    }

    public static VideoEncoder2Configuration ConvertVideoEncoderConfiguration(VideoEncoderConfiguration configuration, IChannelsConfigReader channelsConfigReader)
    {
        // Throws ArgumentException when the token's channel is unknown; a stream format absent
        // from VideoEncodings then throws KeyNotFoundException at the Encoding assignment.
        var videoStreamFormat = GetVideoStreamFormat(configuration.token, channelsConfigReader);

        return new VideoEncoder2Configuration
        {
            token = configuration.token,
            Name = configuration.Name,
            Resolution = new VideoResolution2
            {
                Width = configuration.Resolution.Width,
                Height = configuration.Resolution.Height,
            },
            RateControl = new VideoRateControl2
            {
                BitrateLimit = configuration.RateControl.BitrateLimit,
                FrameRateLimit = configuration.RateControl.FrameRateLimit,
                ConstantBitRateSpecified = false
            },
            GovLength = configuration.H264?.GovLength ?? 0,
            Quality = configuration.Quality,
            Encoding = VideoEncodings[videoStreamFormat]
        };
    }

    public static AudioEncoder2Configuration ConvertAudioEncoderConfiguration(AudioEncoderConfiguration configuration)
    {
        return new AudioEncoder2Configuration
        {
            Name = configuration.Name,
            token = configuration.token,
            Encoding = AudioEncodings[configuration.Encoding],
            SampleRate = configuration.SampleRate,
            Bitrate = configuration.Bitrate,
            UseCount = configuration.UseCount
        };
    }

    /// <summary>
    /// Min and Max throw InvalidOperationException on an empty list, so at least one source is
    /// required. Sources of widths 1920 and 640 give WidthRange 640 to 1920; X and Y ranges stay at
    /// their defaults.
    /// </summary>
    public static VideoSourceConfigurationOptions MakeOptionsForVideoSources(List<VideoSource> videoSources)
    {
        return new VideoSourceConfigurationOptions
        {
            MaximumNumberOfProfiles = videoSources.Count,
            VideoSourceTokensAvailable = videoSources.Select(source => source.token).ToArray(),
            BoundsRange = new IntRectangleRange
            {
                XRange = new IntRange(),
                YRange = new IntRange(),
                WidthRange = new IntRange
                {
                    Min = videoSources.Min(source => source.Resolution.Width),
                    Max = videoSources.Max(source => source.Resolution.Width)
                },
                HeightRange = new IntRange
                {
                    Min = videoSources.Min(source => source.Resolution.Height),
                    Max = videoSources.Max(source => source.Resolution.Height)
                }
            }
        };
    }

    public static AudioSourceConfigurationOptions MakeOptionsForAudioSources(List<AudioSource> audioSources)
    {
        return new AudioSourceConfigurationOptions
        {
            InputTokensAvailable = audioSources.Select(source => source.token).ToArray()
        };
    }

    /// <summary>
    /// Every range is collapsed onto the current value: a BitrateLimit of 4096 gives BitrateRange
    /// 4096 to 4096, and GOV length 30 gives the pair 30, 30.
    /// </summary>
    public static VideoEncoder2ConfigurationOptions MakeOptionsForVideoEncoder2(VideoEncoder2Configuration configuration)
    {
        var result = new VideoEncoder2ConfigurationOptions();

        result.GovLengthRange = new[] { configuration.GovLength, configuration.GovLength };
        result.FrameRatesSupported = new[] { configuration.RateControl.FrameRateLimit };
        result.ProfilesSupported = new[] { configuration.Profile };
        // For a configuration built by ConvertVideoEncoderConfiguration this is the default false,
        // because ConstantBitRate is never set there.
        result.ConstantBitRateSupported = configuration.RateControl.ConstantBitRate;
        result.GuaranteedFrameRateSupported = configuration.GuaranteedFrameRate;
        result.Encoding = configuration.Encoding;
        result.QualityRange = new FloatRange
        {
            Max = configuration.Quality,
            Min = configuration.Quality
        };
        result.ResolutionsAvailable = new[] { configuration.Resolution };
        result.BitrateRange = new IntRange
        {
            Min = configuration.RateControl.BitrateLimit,
            Max = configuration.RateControl.BitrateLimit
        };

        return result;
    }

    /// <summary>
    /// As with video, each list holds one element, the configuration's current bitrate and sample
    /// rate.
    /// </summary>
    public static AudioEncoder2ConfigurationOptions MakeOptionsForAudioEncoder2(AudioEncoder2Configuration configuration)
    {
        var result = new AudioEncoder2ConfigurationOptions();

        result.Encoding = configuration.Encoding;
        result.BitrateList = new[] { configuration.Bitrate };
        result.SampleRateList = new[] { configuration.SampleRate };

        return result;
    }
    #endregion

    #region Methods

    /// <exception cref="ArgumentException">Can't find channel for given token</exception>
    private static VideoStreamFormats GetVideoStreamFormat(string token, IChannelsConfigReader channelsConfigReader)
    {
        // The token carries both the channel id and the stream type; the stream type then selects
        // which of the channel's stream settings gives the format.
        var tokenInfo = ChannelStreamToken.Parse(token);
        var channelId = tokenInfo.ChannelId;
        if (!ChannelsConfigReaderExtensions.TryGetChannelDefinition(channelsConfigReader, channelId, out var channelDefinition))
        {
            throw new ArgumentException($"Can't find channel for given token - {token}");
        }

        var videoStreamFormat = channelDefinition.StreamsSettings[tokenInfo.StreamType].Parameters.StreamFormat;
        return videoStreamFormat;
    }

    /// <exception cref="ArgumentException">Can't find channel for given token</exception>
    private static MediaProfile ConvertProfileToMediaProfile(Profile profile, IChannelsConfigReader channelsConfigReader)
    {
        // The video source configuration is passed through as is; only the video encoder needs
        // converting.
        var result = new MediaProfile
        {
            token = profile.token,
            Name = profile.Name,
            @fixed = profile.@fixed,
            fixedSpecified = profile.fixedSpecified,
            Configurations = new ConfigurationSet
            {
                VideoEncoder = ConvertVideoEncoderConfiguration(profile.VideoEncoderConfiguration, channelsConfigReader),
                VideoSource = profile.VideoSourceConfiguration
            }
        };

        // The audio source is copied only together with an audio encoder, so a profile with an
        // audio source but no audio encoder loses it.
        if (profile.AudioEncoderConfiguration != null)
        {
            result.Configurations.AudioEncoder = ConvertAudioEncoderConfiguration(profile.AudioEncoderConfiguration);
            result.Configurations.AudioSource = profile.AudioSourceConfiguration;
        }

        return result;
    }
    #endregion

    #region Static Fields and Constants

    /// <summary>
    /// MJPEG maps to the Media2 name "JPEG"; the other two keep their names.
    /// </summary>
    private static readonly Dictionary<VideoStreamFormats, string> VideoEncodings = new Dictionary<VideoStreamFormats, string>
    {
        { VideoStreamFormats.MJPEG, "JPEG" },
        { VideoStreamFormats.H264, "H264" },
        { VideoStreamFormats.H265, "H265" }
    };

    private static readonly Dictionary<AudioEncoding, string> AudioEncodings = new Dictionary<AudioEncoding, string>
    {
        { AudioEncoding.G711, "G711" },
        { AudioEncoding.AAC, "AAC" },
        { AudioEncoding.G726, "G726" }
    };
    #endregion
}
