/*
 * Connects to an ONVIF device described by ConnectionParameters and builds an
 * OnvifDeviceCapabilities object. That object lists, per video codec, the encoder tokens with
 * their resolutions and ranges, plus the channel count and audio and PTZ support. Get runs a fixed
 * sequence of requests through the request executor: device time, then capabilities (which set the
 * media and PTZ service paths on the shared factory), profiles, encoder configurations, encoder
 * options, video sources, audio sources and PTZ configurations. Each request goes through
 * ExecuteWithRetry, whose bool result decides whether Get continues, falls back or returns null.
 * Both private helpers write into the same caps object, so results from all encoders accumulate in
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;
using MideDor.DevCon.Onvif.Core;
using MideDor.DevCon.Onvif.Exceptions;
using MideDor.OnvifDeviceManagment;
using MideDor.OnvifMedia;
using MideDor.OnvifPtz;

using Gardalor.ClientServer.Onvif.ServiceReferences.Schema;
using Profile = Gardalor.ClientServer.Onvif.ServiceReferences.Schema.Profile;
using VideoEncoding = Gardalor.ClientServer.Onvif.ServiceReferences.Schema.VideoEncoding;
using OnvifDeviceContext = OnvifClientFactory;
using OnvifServise = OnvifRequestExecutor;
using SecurityPasswordType = ParsecPlugin.Onvif.Clients.SecurityPasswordType;

/// <summary>
/// Определение возможностей устройства ONVIF
/// </summary>
public static class OnvifCapabilityProbe
{
    /// <summary>
    /// Returns null when capabilities, profiles or the encoder list cannot be read, or when no
    /// H264, MPEG4 or JPEG encoder entry is recorded. Throws OnvifException when the device has no
    /// profiles and one cannot be created. Media clients are created only after MediaPath has been
    /// set on the factory's endpoints in the capabilities step, so the order of the steps matters.
    /// </summary>
    public static OnvifDeviceCapabilities Get(ConnectionParameters conParams)
    {
        var hostname = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        // Port defaults to 80 when the address has none; int.Parse throws if the port part is not
        // a number.
        var port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        var path = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Path, string.Empty);
        // Host, port and path joined with colons identify this device to the request executor.
        var deviceHash = string.Format("{0}:{1}:{2}", hostname, port, path);
        var deviceServicesConfig = new MideDor.DevCon.OnvifEndpoints(hostname, port) { DevicePath = path };
        // Credentials are sent with the Digest password type.
        var servicesCredentialsConfig = new OnvifSecurity(ConnectionHelper.GetCredential(conParams),
                                                               SecurityPasswordType.Digest);

        var factory = new OnvifDeviceContext(deviceServicesConfig, servicesCredentialsConfig);
        var onvifSerivce = new OnvifServise(factory, deviceHash, conParams);

        var hasPtz = false;
        // LocalTimeBase is taken just before the device clock is read, so the pair records the
        // device clock against local UTC at about the same moment.
        factory.Security.LocalTimeBase = DateTime.UtcNow;
        if (!onvifSerivce.ExecuteWithRetry(f => { f.Security.ServerTimeBase = f.GetDeviceDateTime(); }))
        {
            Logger.LogError("Cannot get camera time using ONVIF");
            // If the device time cannot be read, the server base falls back to local UTC, making
            // the two bases equal.
            factory.Security.ServerTimeBase = DateTime.UtcNow;
        }
        // Failure of the capabilities request ends the probe with null.
        if (!onvifSerivce.ExecuteWithRetry(x =>
        {
            using (var client = x.CreateDeviceClient(true))
            {
                var capabilities = client.GetCapabilities(new[] { CapabilityCategory.All });
                var address = capabilities.Media.XAddr.Substring(capabilities.Media.XAddr.StartsWith("https://", StringComparison.OrdinalIgnoreCase) ? "https://".Length : "http://".Length);
                factory.Endpoints.MediaPath = NetworkAddressHelper.GetAddressPart(address, AddressPart.Path, address);
                if (capabilities.PTZ != null && !string.IsNullOrEmpty(capabilities.PTZ.XAddr))
                {
                    // hasPtz is set only when the capabilities carry a non-empty PTZ address; the
                    // PTZ step at the end runs only in that case.
                    hasPtz = true;
                    address = capabilities.PTZ.XAddr.Substring(capabilities.PTZ.XAddr.StartsWith("https://", StringComparison.OrdinalIgnoreCase) ? "https://".Length : "http://".Length);
                    // The PTZ service path is stored in Endpoints.ImagingPath.
                    factory.Endpoints.ImagingPath = NetworkAddressHelper.GetAddressPart(address, AddressPart.Path, address);
                }
            }
        }))
        {
            return null;
        }
        Profile[] profiles = null;
        if (!onvifSerivce.ExecuteWithRetry(x =>
        {
            using (var client = x.CreateMediaClient())
            {
                profiles = client.GetProfiles();
            }
        }))
        {
            return null;
        }

        // A device without profiles gets one created; unlike the other failures, failing here
        // throws rather than returning null.
        if (profiles == null || profiles.Length == 0)
        {
            Logger.LogError("Не удалось получить профили");
            Profile trueConfigurationFlowProfile = null;
            if (!onvifSerivce.ExecuteWithRetry(x =>
            {
                using (var client = x.CreateMediaClient())
                {
                    var configurationFlowProfileName = "mcMediaProfile";
                    // The same string serves as both arguments of CreateProfile.
                    trueConfigurationFlowProfile = client.CreateProfile(configurationFlowProfileName, configurationFlowProfileName);
                }
            }))
            {
                throw new OnvifException("Не удалось создать собственный профиль. Готовых профилей на камере нет.");
            }
            // From here profiles always has at least one element, which profiles.Last() below
            // relies on.
            profiles = new[] { trueConfigurationFlowProfile };
        }

        var videoEncoders = new List<VideoEncoderConfiguration>();
        if (!onvifSerivce.ExecuteWithRetry(x =>
        {
            using (var client = x.CreateMediaClient())
            {
                var encoders = client.GetVideoEncoderConfigurations();
                // A null reply is treated as an empty list.
                if (encoders != null)
                {
                    videoEncoders.AddRange(encoders);
                }
            }
        }))
        {
            return null;
        }

        // Fallback: take the encoder configuration embedded in each profile. Profiles without one
        // add null entries, which the loop below skips.
        if (videoEncoders.Count == 0)
        {
            Logger.LogError("Не удалось получить конфигурации видеоэнкодеров");
            videoEncoders.AddRange(profiles.Select(x => x.VideoEncoderConfiguration));
        }

        // Encoders not attached to any profile are collected here and handled after the loop,
        // because the options request needs a profile token.
        var unboundEncoders = new List<VideoEncoderConfiguration>();
        var caps = new OnvifDeviceCapabilities();
        // If a profile uses the encoder, its options are read with that profile's token. If that
        // request fails and the configuration has a non-zero width and height, only its current
        // resolution is recorded instead. Example: options fail for a 1280x720 H264 encoder, so
        // ReadEncoderConfiguration adds just 1280x720 under its token.
        foreach (var videoEncoderConfiguration in videoEncoders)
        {
            if (videoEncoderConfiguration == null || string.IsNullOrEmpty(videoEncoderConfiguration.token))
            {
                continue;
            }
            var conf = profiles.FirstOrDefault(b => b.VideoEncoderConfiguration != null && b.VideoEncoderConfiguration.token == videoEncoderConfiguration.token);
            if (conf == null)
            {
                unboundEncoders.Add(videoEncoderConfiguration);
            }
            else if (!onvifSerivce.ExecuteWithRetry(x =>
                     {
                         using (var client = x.CreateMediaClient())
                         {
                             var options = client.GetVideoEncoderConfigurationOptions(videoEncoderConfiguration.token, conf.token);
                             // Options are written into caps inside the lambda, so a successful
                             // call needs no further step.
                             ReadVideoEncoderConfigurationOptions(caps, videoEncoderConfiguration.token, options);
                         }
                     }) &&
                     videoEncoderConfiguration.Resolution != null &&
                     videoEncoderConfiguration.Resolution.Width != 0 &&
                     videoEncoderConfiguration.Resolution.Height != 0)
            {
                ReadEncoderConfiguration(caps, videoEncoderConfiguration);
            }
        }

        // Each unbound encoder is added in turn to the last profile, which changes the device's
        // configuration; all of them go into that same profile.
        var trueProfile = profiles.Last();
        foreach (var videoEncoderConfiguration in unboundEncoders)
        {
            // The && skips the options request when attaching fails; either failure leads to the
            // same current-resolution fallback as above.
            var optionsRead = onvifSerivce.ExecuteWithRetry(x =>
                              {
                                  using (var client = x.CreateMediaClient())
                                  {
                                      client.AddVideoEncoderConfiguration(trueProfile.token, videoEncoderConfiguration.token);
                                  }
                              })
                              && onvifSerivce.ExecuteWithRetry(x =>
                              {
                                  using (var client = x.CreateMediaClient())
                                  {
                                      var options = client.GetVideoEncoderConfigurationOptions(videoEncoderConfiguration.token, trueProfile.token);
                                      ReadVideoEncoderConfigurationOptions(caps, videoEncoderConfiguration.token, options);
                                  }
                              });
            if (!optionsRead &&
                videoEncoderConfiguration.Resolution != null &&
                videoEncoderConfiguration.Resolution.Width != 0 &&
                videoEncoderConfiguration.Resolution.Height != 0)
            {
                ReadEncoderConfiguration(caps, videoEncoderConfiguration);
            }
        }

        // Channel, audio and PTZ data are not gathered when neither helper recorded any codec
        // entry.
        if (caps.H264Configuration == null && caps.MjpegConfiguration == null && caps.Mpeg4Configuration == null)
        {
            return null;
        }

        VideoSourceConfiguration[] videoSources = null;
        // The exception thrown inside on an empty reply is left to ExecuteWithRetry; ChannelsCount
        // is set only when it reports success.
        if (onvifSerivce.ExecuteWithRetry(x =>
        {
            using (var client = x.CreateMediaClient())
            {
                videoSources = client.GetVideoSourceConfigurations();
                if (videoSources == null || videoSources.Length == 0)
                {
                    throw new OnvifException("Не удалось получить видеоисточники");
                }
            }
        }))
        {
            // Channels are counted as distinct SourceToken values, so configurations with tokens
            // A, A and B give 2.
            caps.ChannelsCount = videoSources.GroupBy(x => x.SourceToken).Count();
        }
        // A multi-channel device needs at least two profiles per channel for the alternative
        // stream. With 2 channels, 3 profiles gives false and 4 gives true, and a count of 1 or
        // less always gives true.
        if (caps.ChannelsCount > 1 && profiles.Length < caps.ChannelsCount * 2)
        {
            caps.AlternativeStreamInMultiChannelMode = false;
        }
        else
        {
            caps.AlternativeStreamInMultiChannelMode = true; // рискнем.
        }

        AudioSourceConfiguration[] audioSources = null;
        // Audio support needs a successful request and at least one audio source configuration.
        if (onvifSerivce.ExecuteWithRetry(x =>
            {
                using (var client = x.CreateMediaClient())
                {
                    audioSources = client.GetAudioSourceConfigurations();
                }
            }) && audioSources != null && audioSources.Length > 0)
        {
            caps.SupportsAudio = true;
        }

        if (hasPtz)
        {
            PTZConfiguration[] ptzs = null;
            // PTZ support needs a successful request that returns at least one PTZ configuration.
            if (onvifSerivce.ExecuteWithRetry(x =>
                {
                    using (var client = factory.CreatePtzClient())
                    {
                        ptzs = client.GetConfigurations();
                    }
                }) && ptzs != null && ptzs.Length > 0)
            {
                caps.SupportPtz = true;
            }
        }
        return caps;
    }

    /// <summary>
    /// Records the encoder's current resolution under its token for every codec it matches. The
    /// H264 and MPEG4 sections and an Encoding of JPEG are checked separately, so one configuration
    /// can land in more than one map. Each codec configuration is created on first use. Resolution
    /// must be non-null; callers check that it has a non-zero width and height. A width and height
    /// pair already listed for the token is not added again, so repeating 1920x1080 leaves one
    /// entry.
    /// </summary>
    private static void ReadEncoderConfiguration(OnvifDeviceCapabilities caps, VideoEncoderConfiguration videoEncoderConfiguration)
    {
        if (videoEncoderConfiguration.H264 != null)
        {
            if (caps.H264Configuration == null)
            {
                caps.H264Configuration = new OnvifVideoConfiguration();
            }

            if (!caps.H264Configuration.VideoEncoderResolutionsMap.ContainsKey(videoEncoderConfiguration.token))
            {
                var resolutions = new List<OnvifVideoSourceResolution> { new OnvifVideoSourceResolution(videoEncoderConfiguration.Resolution.Width, videoEncoderConfiguration.Resolution.Height) };
                caps.H264Configuration.VideoEncoderResolutionsMap.Add(videoEncoderConfiguration.token, resolutions);
            }
            else if (!caps.H264Configuration.VideoEncoderResolutionsMap[videoEncoderConfiguration.token].Any(x => x.Wdith == videoEncoderConfiguration.Resolution.Width && x.Height == videoEncoderConfiguration.Resolution.Height))
            {
                caps.H264Configuration.VideoEncoderResolutionsMap[videoEncoderConfiguration.token].Add(new OnvifVideoSourceResolution(videoEncoderConfiguration.Resolution.Width, videoEncoderConfiguration.Resolution.Height));
            }
        }

        if (videoEncoderConfiguration.MPEG4 != null)
        {
            if (caps.Mpeg4Configuration == null)
            {
                caps.Mpeg4Configuration = new OnvifVideoConfiguration();
            }

            if (!caps.Mpeg4Configuration.VideoEncoderResolutionsMap.ContainsKey(videoEncoderConfiguration.token))
            {
                var resolutions = new List<OnvifVideoSourceResolution> { new OnvifVideoSourceResolution(videoEncoderConfiguration.Resolution.Width, videoEncoderConfiguration.Resolution.Height) };
                caps.Mpeg4Configuration.VideoEncoderResolutionsMap.Add(videoEncoderConfiguration.token, resolutions);
            }
            else if (!caps.Mpeg4Configuration.VideoEncoderResolutionsMap[videoEncoderConfiguration.token].Any(x => x.Wdith == videoEncoderConfiguration.Resolution.Width && x.Height == videoEncoderConfiguration.Resolution.Height))
            {
                caps.Mpeg4Configuration.VideoEncoderResolutionsMap[videoEncoderConfiguration.token].Add(new OnvifVideoSourceResolution(videoEncoderConfiguration.Resolution.Width, videoEncoderConfiguration.Resolution.Height));
            }
        }

        if (videoEncoderConfiguration.Encoding == VideoEncoding.JPEG)
        {
            if (caps.MjpegConfiguration == null)
            {
                caps.MjpegConfiguration = new OnvifVideoConfiguration();
            }

            if (!caps.MjpegConfiguration.VideoEncoderResolutionsMap.ContainsKey(videoEncoderConfiguration.token))
            {
                var resolutions = new List<OnvifVideoSourceResolution> { new OnvifVideoSourceResolution(videoEncoderConfiguration.Resolution.Width, videoEncoderConfiguration.Resolution.Height) };
                caps.MjpegConfiguration.VideoEncoderResolutionsMap.Add(videoEncoderConfiguration.token, resolutions);
            }
            else if (!caps.MjpegConfiguration.VideoEncoderResolutionsMap[videoEncoderConfiguration.token].Any(x => x.Wdith == videoEncoderConfiguration.Resolution.Width && x.Height == videoEncoderConfiguration.Resolution.Height))
            {
                caps.MjpegConfiguration.VideoEncoderResolutionsMap[videoEncoderConfiguration.token].Add(new OnvifVideoSourceResolution(videoEncoderConfiguration.Resolution.Width, videoEncoderConfiguration.Resolution.Height));
            }
        }
    }

    /// <summary>
    /// Adds every available resolution from the options to the per-codec map under
    /// videoEncoderToken, and copies the frame rate range and, for MPEG4 and H264, the GOV length
    /// range. Which sections are read depends on substrings in the upper-cased token. A token
    /// containing H264 and neither other substring reads only H264, and likewise for MPEG and JPEG.
    /// A token with none of them reads every section present, and one with two of them reads none.
    /// Ranges are kept per codec, not per token, so the last encoder read overwrites earlier
    /// ranges.
    /// </summary>
    private static void ReadVideoEncoderConfigurationOptions(OnvifDeviceCapabilities caps, string videoEncoderToken, VideoEncoderConfigurationOptions videoEncoderConfigurationOptions)
    {
        // videoEncoderToken must be non-null here; Get skips encoders with a null or empty token
        // before calling.
        var cap = videoEncoderToken.ToUpper();
        var isH264 = cap.Contains("H264");
        var isMpeg4 = cap.Contains("MPEG");
        var isMjpeg = cap.Contains("JPEG");

        // Each section is read only when its ResolutionsAvailable array is non-empty.
        if (videoEncoderConfigurationOptions.JPEG != null &&
             videoEncoderConfigurationOptions.JPEG.ResolutionsAvailable.Length != 0 &&
             !isH264 && !isMpeg4)
        {
            foreach (var resolution in videoEncoderConfigurationOptions.JPEG.ResolutionsAvailable)
            {
                if (caps.MjpegConfiguration == null)
                {
                    caps.MjpegConfiguration = new OnvifVideoConfiguration();
                }

                if (!caps.MjpegConfiguration.VideoEncoderResolutionsMap.ContainsKey(videoEncoderToken))
                {
                    var resolutions = new List<OnvifVideoSourceResolution> { new OnvifVideoSourceResolution(resolution.Width, resolution.Height) };
                    caps.MjpegConfiguration.VideoEncoderResolutionsMap.Add(videoEncoderToken, resolutions);
                }
                else if (!caps.MjpegConfiguration.VideoEncoderResolutionsMap[videoEncoderToken].Any(x => x.Wdith == resolution.Width && x.Height == resolution.Height))
                {
                    caps.MjpegConfiguration.VideoEncoderResolutionsMap[videoEncoderToken].Add(new OnvifVideoSourceResolution(resolution.Width, resolution.Height));
                }

                var frRange = videoEncoderConfigurationOptions.JPEG.FrameRateRange;
                if (frRange != null)
                {
                    // This is set on each pass of the loop, with the same value every time.
                    caps.MjpegConfiguration.FrameRateRange = new Gardalor.Util.IntRange(frRange.Min, frRange.Max);
                }
            }
        }

        if (videoEncoderConfigurationOptions.MPEG4 != null &&
             videoEncoderConfigurationOptions.MPEG4.ResolutionsAvailable.Length != 0 &&
             !isMjpeg && !isH264)
        {
            foreach (var resolution in videoEncoderConfigurationOptions.MPEG4.ResolutionsAvailable)
            {
                if (caps.Mpeg4Configuration == null)
                {
                    caps.Mpeg4Configuration = new OnvifVideoConfiguration();
                }

                if (!caps.Mpeg4Configuration.VideoEncoderResolutionsMap.ContainsKey(videoEncoderToken))
                {
                    var resolutions = new List<OnvifVideoSourceResolution> { new OnvifVideoSourceResolution(resolution.Width, resolution.Height) };
                    caps.Mpeg4Configuration.VideoEncoderResolutionsMap.Add(videoEncoderToken, resolutions);
                }
                else if (!caps.Mpeg4Configuration.VideoEncoderResolutionsMap[videoEncoderToken].Any(x => x.Wdith == resolution.Width && x.Height == resolution.Height))
                {
                    caps.Mpeg4Configuration.VideoEncoderResolutionsMap[videoEncoderToken].Add(new OnvifVideoSourceResolution(resolution.Width, resolution.Height));
                }
            }

            // Read after the loop; the non-empty array means the loop ran at least once, so
            // Mpeg4Configuration exists here.
            var frRange = videoEncoderConfigurationOptions.MPEG4.FrameRateRange;
            if (frRange != null)
            {
                caps.Mpeg4Configuration.FrameRateRange = new Gardalor.Util.IntRange(frRange.Min, frRange.Max);
            }

            var govRange = videoEncoderConfigurationOptions.MPEG4.GovLengthRange;
            if (govRange != null)
            {
                caps.Mpeg4Configuration.GovLengthRange = new Gardalor.Util.IntRange(govRange.Min, govRange.Max);
            }
        }

        if (videoEncoderConfigurationOptions.H264 != null &&
            videoEncoderConfigurationOptions.H264.ResolutionsAvailable.Length != 0 &&
            !isMjpeg && !isMpeg4)
        {
            foreach (var resolution in videoEncoderConfigurationOptions.H264.ResolutionsAvailable)
            {
                if (caps.H264Configuration == null)
                {
                    caps.H264Configuration = new OnvifVideoConfiguration();
                }

                if (!caps.H264Configuration.VideoEncoderResolutionsMap.ContainsKey(videoEncoderToken))
                {
                    var resolutions = new List<OnvifVideoSourceResolution> { new OnvifVideoSourceResolution(resolution.Width, resolution.Height) };
                    caps.H264Configuration.VideoEncoderResolutionsMap.Add(videoEncoderToken, resolutions);
                }
                else if (!caps.H264Configuration.VideoEncoderResolutionsMap[videoEncoderToken].Any(x => x.Wdith == resolution.Width && x.Height == resolution.Height))
                {
                    caps.H264Configuration.VideoEncoderResolutionsMap[videoEncoderToken].Add(new OnvifVideoSourceResolution(resolution.Width, resolution.Height));
                }
            }

            // As with MPEG4, the non-empty array guarantees H264Configuration was created before
            // the ranges are set.
            var frRange = videoEncoderConfigurationOptions.H264.FrameRateRange;
            if (frRange != null)
            {
                caps.H264Configuration.FrameRateRange = new Gardalor.Util.IntRange(frRange.Min, frRange.Max);
            }

            var govRange = videoEncoderConfigurationOptions.H264.GovLengthRange;
            if (govRange != null)
            {
                caps.H264Configuration.GovLengthRange = new Gardalor.Util.IntRange(govRange.Min, govRange.Max);
            }
        }
    }
}
