/*
 * Probes a camera over ONVIF and builds an OnvifDeviceCapabilities object. The object describes
 * the camera's video codecs, resolutions per encoder, frame-rate and GOV length ranges, channel
 * count, and audio and PTZ support. Get runs the whole sequence through one CameraTimeSync
 * wrapper: it first aligns the security time base with the camera clock, then discovers service
 * paths, profiles and video encoder configurations, and only after that queries encoder options.
 * The two private helpers merge into the same caps object, keyed by encoder token, so their
 * results build up across every encoder visited. Get returns null when a required step fails or
 * when no H264, MPEG4 or JPEG encoder was recorded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Text;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Util;
using Basic.Utils.Network;
using MideDor.DevCon.Onvif;
using MideDor.DevCon.Onvif.Core;
using MideDor.DevCon.Onvif.Exceptions;
using MideDor.OnvifDeviceManagment;
using MideDor.OnvifEvent;
using MideDor.OnvifImaging;
using MideDor.OnvifMedia;
using MideDor.OnvifPtz;
using Address = MideDor.OnvifEvent.Address;
using AudioEncoder = MideDor.OnvifMedia.AudioEncoder;
using AudioSourceConfiguration = MideDor.OnvifMedia.AudioSourceConfiguration;
using Capabilities = MideDor.OnvifDeviceManagment.Capabilities;
using ConstantBitRate = MideDor.OnvifMedia.ConstantBitRate;
using H264Configuration = MideDor.OnvifMedia.H264Configuration;
using IntRange = MideDor.OnvifMedia.IntRange;
using Resolution = MideDor.OnvifMedia.Resolution;
using VideoAnalyticsConfiguration = MideDor.OnvifMedia.VideoAnalyticsConfiguration;
using VideoEncoderConfiguration = MideDor.OnvifMedia.VideoEncoderConfiguration;
using VideoEncoderConfigurationOptions = MideDor.OnvifMedia.VideoEncoderConfigurationOptions;
using VideoEncoding = MideDor.OnvifMedia.VideoEncoding;
using VideoResolution = MideDor.OnvifMedia.VideoResolution;
using VideoSourceConfiguration = MideDor.OnvifMedia.VideoSourceConfiguration;

/// <summary>
/// Get builds its own endpoints, security object and client factory on each call, so no probe state
/// is kept in static fields.
/// </summary>
public static class OnvifDevCon
{
    /// <summary>
    /// Returns null if capabilities, profiles or encoder configurations cannot be read, or if no
    /// video codec ends up recorded. Throws OnvifException if the camera has no profiles and one
    /// cannot be created. The channel-count, audio and PTZ steps are optional and only leave their
    /// fields unset when they fail.
    /// </summary>
    public static OnvifDeviceCapabilities Get(ConnectionParameters conParams)
    {

        // The full address is the fallback for the host, so an address with no scheme or port
        // still yields a host.
        string host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        // The port defaults to 80 when the address has none; int.Parse throws if the extracted
        // port text is not numeric.
        int devPort = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        string path = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Path, string.Empty);


        // Identifier handed to CameraTimeSync. For example, host cam1, port 8080 and path
        // onvif/device give "cam1:8080:onvif/device"; with no path it ends in a trailing colon.
        string ip = string.Format("{0}:{1}:{2}", host, devPort, path);

        OnvifEndpoints camInfo = new OnvifEndpoints(host, devPort) { DevicePath = path };
        // Credentials come from the connection parameters and are sent with the Digest password
        // type by the clients this factory creates.
        OnvifSecurity info = new OnvifSecurity(CameraNetworkInfo.GetCredential(conParams), SecurityPasswordType.Digest);
        OnvifClientFactory session = new OnvifClientFactory(camInfo, info);

        bool hasPtz = false;
        // Every later device call is wrapped in manager.Execute, whose bool result is the success
        // flag each step tests; the delegate receives a factory to create clients from.
        var manager = new CameraTimeSync(session, ip, conParams.Address);
        // Local time is captured just before the camera is asked for its time, so the two time
        // bases describe nearly the same moment on both clocks.
        session.Security.LocalTimeBase = DateTime.UtcNow;
        // The camera clock is read first, so every later request runs with a server time base
        // already set.
        if (!manager.Execute(delegate(OnvifClientFactory factory)
                                 {
                                     factory.Security.ServerTimeBase = factory.GetDeviceDateTime();
                                 }))
        {
            Logger.Warn("Cannot get camera time using ONVIF");
            // On failure the camera clock is taken to equal local UTC, and the probe continues
            // instead of stopping.
            session.Security.ServerTimeBase = DateTime.UtcNow;
        }
        // The capabilities reply is the only source of service paths here. If this step fails, Get
        // returns null because no media path is known.
        if (!manager.Execute(delegate(OnvifClientFactory factory)
                                 {
                                     using (DeviceClient deviceClient = factory.CreateDeviceClient(true))
                                     {
                                         Capabilities capabilities = deviceClient.GetCapabilities(new[] { CapabilityCategory.All });

                                         string mediaAddress = capabilities.Media.XAddr.Substring(capabilities.Media.XAddr.StartsWith("https://", StringComparison.OrdinalIgnoreCase) ? "https://".Length : "http://".Length);
                                         session.Endpoints.MediaPath = NetworkAddressHelper.GetAddressPart(mediaAddress, AddressPart.Path, mediaAddress);
                                         // PTZ is optional. hasPtz records it so that the PTZ
                                         // query at the end runs only when a PTZ service address
                                         // was advertised.
                                         if (capabilities.PTZ != null && !string.IsNullOrEmpty(capabilities.PTZ.XAddr))
                                         {
                                             hasPtz = true;
                                             string ptzPath = capabilities.PTZ.XAddr.Substring(capabilities.PTZ.XAddr.StartsWith("https://", StringComparison.OrdinalIgnoreCase) ? "https://".Length : "http://".Length);
                                             session.Endpoints.PtzPath = NetworkAddressHelper.GetAddressPart(ptzPath, AddressPart.Path, ptzPath);
                                         }

                                     }
                                 }))
        {
            return null;
        }

        // Assigned inside the delegate; if the call fails, Get has already returned null before
        // profiles is read.
        Profile[] profiles = null;
        // Profiles are needed to pair encoder configurations with profile tokens when asking for
        // options.
        if (!manager.Execute(delegate(OnvifClientFactory factory)
                                 {
                                     using (MediaClient mediaManagementClient = factory.CreateMediaClient())
                                     {
                                         profiles = mediaManagementClient.GetProfiles();
                                     }
                                 }))
        {
            return null;
        }

        // A camera with no ready profiles gets one created, so that the later option queries and
        // the attach step have a profile token to use.
        if (profiles == null || profiles.Length == 0)
        {
            Logger.Warn("Не удалось получить профили");

            Profile profile = null;
            if (!manager.Execute(delegate(OnvifClientFactory factory)
            {
                using (MediaClient mediaManagementClient = factory.CreateMediaClient())
                {
                    string profileName = "mcMediaProfile";
                    profile = mediaManagementClient.CreateProfile(profileName, profileName);
                }
            }))
            {
                // Unlike the other failures, this throws instead of returning null, because every
                // later step depends on at least one profile.
                throw new OnvifException("Не удалось создать собственный профиль. Готовых профилей на камере нет.");
            }

            // profiles now holds exactly one element, the new profile, which also becomes
            // lastProfile below.
            profiles = new[] {profile};
        }
        List<VideoEncoderConfiguration> videoEncoders = new List<VideoEncoderConfiguration>();
        // A null array from the device is treated as empty, not as a failure; only a failed call
        // returns null.
        if (!manager.Execute(delegate(OnvifClientFactory factory)
                                 {
                                     using (MediaClient mediaManagementClient = factory.CreateMediaClient())
                                     {
                                         VideoEncoderConfiguration[] encoders =
                                             mediaManagementClient.GetVideoEncoderConfigurations();

                                         if (encoders != null)
                                         {
                                             videoEncoders.AddRange(encoders);
                                         }
                                     }
                                 }))
        {
            return null;
        }
        if (videoEncoders.Count == 0)
        {
            // попробовать прочитать данные из профилей
            Logger.Warn("Не удалось получить конфигурации видеоэнкодеров");
            // Fallback that collects the configurations embedded in profiles, skipping profiles
            // without one. The same configuration can appear in several profiles; both helpers
            // deduplicate by token and resolution, so repeats add nothing.
            videoEncoders.AddRange(profiles.Select(x => x.VideoEncoderConfiguration).Where(x => x != null));
        }

        // Despite its name, this list holds configurations that no profile uses. They are attached
        // to a profile in the second pass before their options are read.
        List<VideoEncoderConfiguration> validVideoEncoderConfigurations = new List<VideoEncoderConfiguration>();

        // Single accumulator shared by both helpers and both passes.
        OnvifDeviceCapabilities caps = new OnvifDeviceCapabilities();
        
        foreach (VideoEncoderConfiguration videoEncoderConfiguration in videoEncoders)
        {
            VideoEncoderConfiguration configuration = videoEncoderConfiguration;
            // Configurations without a token are skipped entirely, since both the profile lookup
            // and the options query need it.
            if (!String.IsNullOrEmpty(configuration.token))
            {
                // Finds a profile that already uses this encoder, so options can be requested in
                // that profile's context without changing the camera.
                Profile profile = profiles.FirstOrDefault(b => b.VideoEncoderConfiguration != null
                                                               && b.VideoEncoderConfiguration.token == configuration.token);
                if (profile == null)
                {
                    validVideoEncoderConfigurations.Add(configuration);
                }
                else
                {
                    // Evaluation order matters here. The options query runs first and merges its
                    // data on success. The configuration's own current resolution is recorded only
                    // if that query succeeded and the resolution is non-zero in both dimensions.
                    // For example, a 0x0 resolution still contributes options but adds no entry
                    // from the configuration itself.
                    if (!manager.Execute(
                        delegate(OnvifClientFactory factory)
                            {
                                using (MediaClient mediaClient = factory.CreateMediaClient())
                                {
                                    VideoEncoderConfigurationOptions configurationOptions =
                                        mediaClient.GetVideoEncoderConfigurationOptions(configuration.token,
                                            profile.token);

                                    OnvifDevCon.ReadVideoEncoderConfigurationOptions(caps, configuration.token, configurationOptions);
                                }
                            }) && configuration.Resolution != null
                              && configuration.Resolution.Width != 0
                              && configuration.Resolution.Height != 0)
                    {
                        
                        OnvifDevCon.ReadEncoderConfiguration(caps, configuration);
                    }


                }
            }
        }

        // Each unbound encoder is attached in turn to this one profile, the last element of the
        // array; when a profile was created above, it is the only one.
        Profile lastProfile = profiles.Last();

        // Second pass, over encoders no profile used: attach, then query options, then record the
        // configuration, with the same resolution guard as the first pass.
        foreach (VideoEncoderConfiguration videoEncoderConfiguration in validVideoEncoderConfigurations)
        {
            // The attach call changes the camera's profile. If it fails, && skips the options
            // query and nothing is recorded for this encoder.
            if (
                !(manager.Execute(
                    delegate(OnvifClientFactory factory)
                        {
                            using (MediaClient mediaClient = factory.CreateMediaClient())
                            {
                                mediaClient.AddVideoEncoderConfiguration(lastProfile.token,
                                    videoEncoderConfiguration.token);

                            }
                        })
                  &&
                  manager.Execute(
                      delegate(OnvifClientFactory factory)
                          {
                              using (MediaClient mediaClient = factory.CreateMediaClient())
                              {
                                  VideoEncoderConfigurationOptions configurationOptions =
                                      mediaClient.GetVideoEncoderConfigurationOptions(videoEncoderConfiguration.token,
                                          lastProfile.token);

                                  OnvifDevCon.ReadVideoEncoderConfigurationOptions(caps, videoEncoderConfiguration.token, configurationOptions);
                              }
                          })) && videoEncoderConfiguration.Resolution != null
                && videoEncoderConfiguration.Resolution.Width != 0
                && videoEncoderConfiguration.Resolution.Height != 0)
            {
                
                OnvifDevCon.ReadEncoderConfiguration(caps, videoEncoderConfiguration);
            }
            
            
        }

        // No codec entry from either pass means there is no usable video encoder, so the probe
        // yields null.
        if (caps.H264Configuration == null && caps.MjpegConfiguration == null && caps.Mpeg4Configuration == null)
        {
            return null;
        }

        VideoSourceConfiguration[] videoSourceConfigurations = null;
        // The throw inside the delegate makes an empty array count as a failed step, so
        // ChannelsCount is set only from a non-empty list.
        if (manager.Execute(
            delegate(OnvifClientFactory factory)
                {
                    using (MediaClient mediaClient = factory.CreateMediaClient())
                    {

                        videoSourceConfigurations = mediaClient.GetVideoSourceConfigurations();
                        if (videoSourceConfigurations == null || videoSourceConfigurations.Length == 0)
                        {
                            throw new OnvifException("Не удалось получить видеоисточники");
                        }
                    }
                }))
        {
            // Channels are counted as distinct source tokens. For example, four configurations
            // over sources A, A, B and C give 3.
            caps.ChannelsCount = videoSourceConfigurations.GroupBy(x => x.SourceToken).Count();
        }

        // Alternative streams need two profiles per channel. For example, 4 channels with 6
        // profiles gives 6 < 8, so the flag is false; a count of 0 or 1 always gives true.
        if (caps.ChannelsCount > 1 && profiles.Length < caps.ChannelsCount * 2)
        {
            // Профилей для альтернативного потока недостаточно
            caps.AlternativeStreamInMultiChannelMode = false;
        }
        else
        {
            caps.AlternativeStreamInMultiChannelMode = true;
        }


        AudioSourceConfiguration[] audioSourceConfigurations = null;
        // Audio support needs only one audio source configuration; a failed call leaves
        // SupportsAudio untouched.
        if (manager.Execute(
                    delegate(OnvifClientFactory factory)
                    {
                        using (MediaClient mediaClient = factory.CreateMediaClient())
                        {
                            audioSourceConfigurations = mediaClient.GetAudioSourceConfigurations();
                        }
                    }))
        {
            if (audioSourceConfigurations != null && audioSourceConfigurations.Length > 0)
            {
                caps.SupportsAudio = true;
            }
        }
        
        if (hasPtz)
        {
            PTZConfiguration[] ptzConfigurations = null;
            // Uses the outer session rather than a delegate parameter; its PtzPath was set in the
            // capabilities step.
            if (manager.Execute(
                delegate
                    {
                        using (PTZClient ptzClient = session.CreatePtzClient())
                        {
                            ptzConfigurations = ptzClient.GetConfigurations();
                        }
                    }))
            {
                // PTZ is reported only when the service was advertised and returns at least one
                // configuration.
                if (ptzConfigurations != null && ptzConfigurations.Length > 0)
                {
                    caps.SupportPtz = true;
                }
            }
        }

        return caps;
    }

    /// <summary>
    /// Merges one configuration's current resolution into caps under its token, for each codec it
    /// matches. H264 and MPEG4 are detected by their sub-configurations being present, JPEG by the
    /// Encoding value. Requires a non-null Resolution, which both callers check first. A
    /// configuration carrying several of these markers is recorded under each codec.
    /// </summary>
    private static void ReadEncoderConfiguration(OnvifDeviceCapabilities caps, VideoEncoderConfiguration videoEncoderConfiguration)
    {
        if (videoEncoderConfiguration.H264 != null)
        {
            if (caps.H264Configuration == null)
            {
                caps.H264Configuration = new OnvifVideoConfiguration();
            }
            // The first sighting of a token creates its list with this resolution. Later sightings
            // add the size only if no entry with equal Wdith and Height exists, so repeats from
            // both passes or from shared profiles do not pile up.
            if (!caps.H264Configuration.VideoEncoderResolutionsMap.ContainsKey(videoEncoderConfiguration.token))
            {
                List<OnvifVideoSourceResolution> resolutions =
                    new List<OnvifVideoSourceResolution>
                            {
                                new OnvifVideoSourceResolution(
                                    videoEncoderConfiguration.Resolution.Width,
                                    videoEncoderConfiguration.Resolution.Height)
                            };
                caps.H264Configuration.VideoEncoderResolutionsMap.Add(videoEncoderConfiguration.token,
                                                                              resolutions);
            }
            else
            {
                // Linear search over the token's list; sizes are compared by value, not by object
                // identity.
                if (!caps.H264Configuration.VideoEncoderResolutionsMap[videoEncoderConfiguration.token].
                    Any(x => x.Wdith == videoEncoderConfiguration.Resolution.Width && x.Height == videoEncoderConfiguration.Resolution.Height))
                {
                    caps.H264Configuration.VideoEncoderResolutionsMap[videoEncoderConfiguration.token].Add(new OnvifVideoSourceResolution(
                        videoEncoderConfiguration.Resolution.Width, videoEncoderConfiguration.Resolution.Height));    
                }
                
            }

           
        }

        // Same merge as the H264 block, into the MPEG4 entry.
        if (videoEncoderConfiguration.MPEG4 != null)
        {
            if (caps.Mpeg4Configuration == null)
            {
                caps.Mpeg4Configuration = new OnvifVideoConfiguration();
            }
            if (!caps.Mpeg4Configuration.VideoEncoderResolutionsMap.ContainsKey(videoEncoderConfiguration.token))
            {
                List<OnvifVideoSourceResolution> resolutions =
                    new List<OnvifVideoSourceResolution>
                            {
                                new OnvifVideoSourceResolution(
                                    videoEncoderConfiguration.Resolution.Width,
                                    videoEncoderConfiguration.Resolution.Height)
                            };
                caps.Mpeg4Configuration.VideoEncoderResolutionsMap.Add(videoEncoderConfiguration.token,
                                                                       resolutions);
            }
            else
            {
                if (!caps.Mpeg4Configuration.VideoEncoderResolutionsMap[videoEncoderConfiguration.token].
                    Any(x => x.Wdith == videoEncoderConfiguration.Resolution.Width && x.Height == videoEncoderConfiguration.Resolution.Height))
                {
                    caps.Mpeg4Configuration.VideoEncoderResolutionsMap[videoEncoderConfiguration.token].Add(new OnvifVideoSourceResolution(
                        videoEncoderConfiguration.Resolution.Width, videoEncoderConfiguration.Resolution.Height));    
                }
                
            }

            
        }

        // JPEG has no sub-configuration check here; the Encoding value alone decides.
        if (videoEncoderConfiguration.Encoding==VideoEncoding.JPEG)
        {
            if (caps.MjpegConfiguration == null)
            {
                caps.MjpegConfiguration=new  OnvifVideoConfiguration();
            }
            if (!caps.MjpegConfiguration.VideoEncoderResolutionsMap.ContainsKey(videoEncoderConfiguration.token))
            {
                List<OnvifVideoSourceResolution> resolutions =
                    new List<OnvifVideoSourceResolution>
                            {
                                new OnvifVideoSourceResolution(
                                    videoEncoderConfiguration.Resolution.Width,
                                    videoEncoderConfiguration.Resolution.Height)
                            };
                caps.MjpegConfiguration.VideoEncoderResolutionsMap.Add(videoEncoderConfiguration.token,
                                                                              resolutions);
            }
            else
            {
                if (!caps.MjpegConfiguration.VideoEncoderResolutionsMap[videoEncoderConfiguration.token].
                    Any(x => x.Wdith == videoEncoderConfiguration.Resolution.Width && x.Height == videoEncoderConfiguration.Resolution.Height))
                {
                    caps.MjpegConfiguration.VideoEncoderResolutionsMap[videoEncoderConfiguration.token].Add(new OnvifVideoSourceResolution(
                        videoEncoderConfiguration.Resolution.Width, videoEncoderConfiguration.Resolution.Height));    
                }
                
            }
        }
    }

    /// <summary>
    /// Merges the option lists for one encoder token into caps, creating each codec entry on first
    /// use. The token name acts as a hint: a token containing H264, MPEG or JPEG blocks the option
    /// lists of the other codecs. For example, "main_h264" reads only H264 options, while a token
    /// with none of these words reads every list the device returns.
    /// </summary>
    private static void ReadVideoEncoderConfigurationOptions(OnvifDeviceCapabilities caps, string videoEncoderToken, VideoEncoderConfigurationOptions videoEncoderConfigurationOptions)
    {
        // Upper-casing makes the name check case-insensitive, so "h264" and "H264" match alike.
        string encoderName = videoEncoderToken.ToUpper();
        bool h264 = encoderName.Contains("H264");
        bool mpeg = encoderName.Contains("MPEG");
        bool jpeg = encoderName.Contains("JPEG");
        // JPEG options are read unless the token names H264 or MPEG, and only when at least one
        // resolution is listed.
        if (videoEncoderConfigurationOptions.JPEG != null)
        {
            if (videoEncoderConfigurationOptions.JPEG.ResolutionsAvailable.Length > 0 && !h264 && !mpeg)
            {
                foreach (VideoResolution videoResolution in videoEncoderConfigurationOptions.JPEG.ResolutionsAvailable)
                {
                    VideoResolution resolution = videoResolution;
                    // Created inside the loop. Because the Length check guarantees at least one
                    // pass, the FrameRateRange assignment after the loop finds a non-null
                    // MjpegConfiguration.
                    if (caps.MjpegConfiguration == null)
                    {
                        caps.MjpegConfiguration = new OnvifVideoConfiguration();
                    }
                    // Same token-keyed merge as ReadEncoderConfiguration, deduplicated by size,
                    // applied to each available resolution.
                    if (!caps.MjpegConfiguration.VideoEncoderResolutionsMap.ContainsKey(videoEncoderToken))
                    {
                        List<OnvifVideoSourceResolution> resolutions =
                            new List<OnvifVideoSourceResolution>
                                    {
                                        new OnvifVideoSourceResolution(
                                            resolution.Width,
                                            resolution.Height)
                                    };
                        caps.MjpegConfiguration.VideoEncoderResolutionsMap.Add(videoEncoderToken,
                                                                                       resolutions);
                    }
                    else
                    {
                        if (!caps.MjpegConfiguration.VideoEncoderResolutionsMap[videoEncoderToken].Any(
                            x => x.Wdith == resolution.Width && x.Height == resolution.Height))
                        {
                            caps.MjpegConfiguration.VideoEncoderResolutionsMap[videoEncoderToken].Add(new OnvifVideoSourceResolution(resolution.Width,
                                                                         resolution.Height));    
                        }
                        
                    }


                }
                
                // The frame-rate range belongs to the codec, not the token, so each later call
                // that has a range overwrites it and the last encoder queried wins. It is
                // converted from the ONVIF IntRange to Gardalor.Util.IntRange.
                IntRange range = videoEncoderConfigurationOptions.JPEG.FrameRateRange;
                if (range!=null)
                {
                    caps.MjpegConfiguration.FrameRateRange = new Gardalor.Util.IntRange(range.Min, range.Max);        
                }
                
            }
        }

        // MPEG4 options are read unless the token names JPEG or H264.
        if (videoEncoderConfigurationOptions.MPEG4 != null)
        {
            if (videoEncoderConfigurationOptions.MPEG4.ResolutionsAvailable.Length > 0 && !jpeg && !h264)
            {
                foreach (var videoResolution in videoEncoderConfigurationOptions.MPEG4.ResolutionsAvailable)
                {
                    VideoResolution resolution = videoResolution;
                    // Created on first use inside the loop, so the range assignments after the
                    // loop find a non-null entry.
                    if (caps.Mpeg4Configuration == null)
                    {
                        caps.Mpeg4Configuration = new OnvifVideoConfiguration();
                    }
                    if (!caps.Mpeg4Configuration.VideoEncoderResolutionsMap.ContainsKey(videoEncoderToken))
                    {
                        List<OnvifVideoSourceResolution> resolutions =
                            new List<OnvifVideoSourceResolution>
                                    {
                                        new OnvifVideoSourceResolution(
                                            resolution.Width,
                                            resolution.Height)
                                    };
                        caps.Mpeg4Configuration.VideoEncoderResolutionsMap.Add(videoEncoderToken,
                                                                               resolutions);
                    }
                    else
                    {
                        if (!caps.Mpeg4Configuration.VideoEncoderResolutionsMap[videoEncoderToken].Any(
                            x => x.Wdith == resolution.Width && x.Height == resolution.Height))
                        {
                            caps.Mpeg4Configuration.VideoEncoderResolutionsMap[videoEncoderToken].Add(new OnvifVideoSourceResolution(resolution.Width,
                                                                         resolution.Height));    
                        }
                        
                    }
                }
                
                IntRange range = videoEncoderConfigurationOptions.MPEG4.FrameRateRange;
                if (range!=null)
                {
                    caps.Mpeg4Configuration.FrameRateRange = new Gardalor.Util.IntRange(range.Min, range.Max);
                }
                // The GOV length range is handled like the frame-rate range: it is codec-wide and
                // overwritten by each later call that supplies one.
                IntRange govRange = videoEncoderConfigurationOptions.MPEG4.GovLengthRange;
                if (govRange!=null)
                {
                    caps.Mpeg4Configuration.GovLengthRange = new  Gardalor.Util.IntRange(govRange.Min, govRange.Max);    
                }
            }
        }

        // H264 options are read unless the token names JPEG or MPEG.
        if (videoEncoderConfigurationOptions.H264 != null)
        {
            if (videoEncoderConfigurationOptions.H264.ResolutionsAvailable.Length > 0 && !jpeg && !mpeg)
            {
                foreach (var videoResolution in videoEncoderConfigurationOptions.H264.ResolutionsAvailable)
                {
                    VideoResolution resolution = videoResolution;
                    // As in the other two blocks, the entry is created inside the loop, so
                    // H264Configuration is non-null when the ranges are set below.
                    if (caps.H264Configuration == null)
                    {
                        caps.H264Configuration = new OnvifVideoConfiguration();
                    }
                    if (!caps.H264Configuration.VideoEncoderResolutionsMap.ContainsKey(videoEncoderToken))
                    {
                        List<OnvifVideoSourceResolution> resolutions =
                            new List<OnvifVideoSourceResolution>
                                    {
                                        new OnvifVideoSourceResolution(
                                            resolution.Width,
                                            resolution.Height)
                                    };
                        caps.H264Configuration.VideoEncoderResolutionsMap.Add(videoEncoderToken,
                                                                              resolutions);
                    }
                    else
                    {
                        if (!caps.H264Configuration.VideoEncoderResolutionsMap[videoEncoderToken].Any(
                            x => x.Wdith == resolution.Width && x.Height == resolution.Height))
                        {
                            caps.H264Configuration.VideoEncoderResolutionsMap[videoEncoderToken].Add(new OnvifVideoSourceResolution(resolution.Width,
                                                                         resolution.Height));    
                        }
                        
                        
                    }
                }
                // The H264 frame-rate and GOV ranges follow the same last-writer rule as the other
                // codecs.
                IntRange range = videoEncoderConfigurationOptions.H264.FrameRateRange;
                if (range!=null)
                {
                    caps.H264Configuration.FrameRateRange = new Gardalor.Util.IntRange(range.Min, range.Max);
                }
                IntRange govRange = videoEncoderConfigurationOptions.H264.GovLengthRange;
                if (govRange!=null)
                {
                    caps.H264Configuration.GovLengthRange = new  Gardalor.Util.IntRange(govRange.Min, govRange.Max);    
                }
            }
        }
    }
}
