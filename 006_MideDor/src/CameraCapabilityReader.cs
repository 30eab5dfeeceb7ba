/*
 * Connects to an ONVIF camera and builds an OnvifDeviceCapabilities record of its supported video
 * codecs, resolutions, frame-rate and GOV ranges, channel count, audio and PTZ support. Get makes
 * one media session and one OnvifCallRunner, and sends every device request through that runner's
 * ExecuteRequest, whose boolean result decides whether to go on, fall back or return null. The
 * capability request stores the media and PTZ service paths on the shared session before any media
 * request is made. Encoder data flows through the two private readers into the same caps instance,
 * which collects per-token resolution lists for each codec.
 */
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;
using MideDor.DevCon.Onvif.Core;
using MideDor.DevCon.Onvif.Exceptions;
using MideDor.OnvifMedia;
using System;
using System.Collections.Generic;
using System.Linq;
using IntRange = Gardalor.Util.IntRange;

/// <summary>
/// Stateless helper: all state lives in the session, runner and caps objects created inside a
/// single Get call, so separate calls share nothing.
/// </summary>
public static class CameraCapabilityReader
{
    /// <summary>
    /// Returns null when the capability, profile or encoder-list request fails, or when no H264,
    /// MPEG4 or JPEG encoder is found. It throws OnvifException when the camera has no profiles and
    /// one cannot be created. Later steps depend on values set by earlier ones (service paths,
    /// profiles, encoder list), so the order of requests matters.
    /// </summary>
    public static OnvifDeviceCapabilities Get(ConnectionParameters conParams)
    {
        // Host, port and path are cut from the same address string, each with its own fallback
        // argument; the port part is passed "80" as its fallback.
        var ip = NetworkAddressHelper.GetPartOfAddress(conParams.Address, AddressPart.Host, conParams.Address);
        // int.Parse throws FormatException if the port part returned is not numeric.
        var port = int.Parse(NetworkAddressHelper.GetPartOfAddress(conParams.Address, AddressPart.Port, "80"));
        var hostname = NetworkAddressHelper.GetPartOfAddress(conParams.Address, AddressPart.Path, string.Empty);
        string host = $"{ip}:{port}:{hostname}";

        var s = new OnvifServices(ip, port)
        {
            Hostname = hostname
        };

        var sec = new OnvifAuthentication(AddressResolver.GetCredential(conParams), SecurityPasswordType.Digest);

        var session = new MediaSession(s, sec);

        var runner = new OnvifCallRunner(session, host, conParams.Address);

        bool ptzSupported = false;

        // Set before the first request so the counter service has a timestamp from the start of
        // this session.
        session.CounterService.LastRequest = DateTime.UtcNow;

        // A failure here is not fatal: the camera time falls back to local UTC and reading
        // continues.
        bool cameraTimeFound = runner.ExecuteRequest(factory =>
        {
            factory.CounterService.CameraDateTime = factory.GetCameraDateTime();
        });
        if (!cameraTimeFound)
        {
            Logger.Error("Cannot get camera time using ONVIF");
            session.CounterService.CameraDateTime = DateTime.UtcNow;
        }

        // Capabilities are read first because the media and PTZ paths found here are written to
        // session.Services, ahead of the media and PTZ requests made after this step.
        if (!runner.ExecuteRequest(factory =>
        {
            using (var client = factory.DevClient(true))
            {
                var responce = client.GetCapabilities(new MideDor.OnvifDeviceManagment.CapabilityCategory[] { MideDor.OnvifDeviceManagment.CapabilityCategory.All });

                var uriString = responce.Media.XAddr;
                uriString = uriString.Substring(uriString.IndexOf("://", StringComparison.Ordinal) + "://".Length);
                session.Services.MediaUri = NetworkAddressHelper.GetPartOfAddress(uriString, AddressPart.Path, uriString);

                // PTZ is marked as supported only when the camera reports a non-empty PTZ address;
                // this flag later decides whether PTZ configurations are queried at all.
                if (responce.PTZ != null && !string.IsNullOrEmpty(responce.PTZ.XAddr))
                {
                    ptzSupported = true;
                    uriString = responce.PTZ.XAddr.Substring(responce.PTZ.XAddr.IndexOf("://", StringComparison.Ordinal) + "://".Length);
                    session.Services.PtzUri = NetworkAddressHelper.GetPartOfAddress(uriString, AddressPart.Path, uriString);
                }
            }
        }))
            return null;

        Profile[] profiles = null;
        if (!runner.ExecuteRequest(factory =>
         {
             using (var client = factory.MediaClient())
                 profiles = client.GetProfiles();
         })) return null;


        // With no profiles on the camera, one profile is created under the fixed name
        // "mcMediaProfile", used for both name and token. After this block profiles holds at least
        // one entry, which the later Last() call relies on.
        if (profiles == null || profiles.Length == 0)
        {
            Profile createdProfile = null;
            Logger.Error("Не удалось получить профили");
            if (!runner.ExecuteRequest(factory =>
            {
                using (var client = factory.MediaClient())
                {
                    var str = "mcMediaProfile";
                    createdProfile = client.CreateProfile(str, str);
                }
            })) throw new OnvifException("Не удалось создать собственный профиль. Готовых профилей на камере нет.");
            profiles = new[] { createdProfile };
        }

        var encoderConfigurations = new List<VideoEncoderConfiguration>();
        if (!runner.ExecuteRequest(factory =>
          {
              using (var client = factory.MediaClient())
              {
                  var configs = client.GetVideoEncoderConfigurations();
                  if (configs != null)
                      encoderConfigurations.AddRange(configs);
              }
          })) return null;


        // If the camera lists no encoder configurations, the ones embedded in the profiles are
        // used instead. Several profiles sharing one configuration add it more than once, but the
        // per-token maps below ignore repeated resolutions.
        if (encoderConfigurations.Count == 0)
        {
            Logger.Error("Не удалось получить конфигурации видеоэнкодеров");
            encoderConfigurations.AddRange(profiles.Where(x => x.VideoEncoderConfiguration != null).Select(x => x.VideoEncoderConfiguration));
        }


        // считать параметры видеоэнкодеров из конфигурации
        var videoConfigurations = new List<VideoEncoderConfiguration>();
        // Shared accumulator: both readers write into this one instance for every encoder.
        var caps = new OnvifDeviceCapabilities();

        foreach (var videoEncoderConfiguration in encoderConfigurations)
        {

            // A token is needed both to match a profile and as the key of the resolution maps, so
            // tokenless configurations are dropped here and are never passed to the readers.
            if (string.IsNullOrEmpty(videoEncoderConfiguration.token))
                continue;

            // Options can only be asked for with a profile token, so each configuration is matched
            // to the profile that uses it. Unmatched ones are queued and handled later through the
            // last profile.
            var p = profiles.FirstOrDefault(x => x.VideoEncoderConfiguration != null
                                                    && x.VideoEncoderConfiguration.token == videoEncoderConfiguration.token);

            if (p == null)
            {
                videoConfigurations.Add(videoEncoderConfiguration);
                continue;
            }

            // The configuration's current resolution is added only when the options request
            // succeeded and that resolution is non-zero. For a 1920x1080 H264 encoder, both the
            // option list and 1920x1080 end up under its token, with duplicates skipped.
            if (!runner.ExecuteRequest(factory =>
              {
                  using (var client = factory.MediaClient())
                  {
                      var cfgOptions = client.GetVideoEncoderConfigurationOptions(videoEncoderConfiguration.token, p.token);
                      ReadVideoEncoderConfigurationOptions(caps, videoEncoderConfiguration.token, cfgOptions);
                  }
              })
                && videoEncoderConfiguration.Resolution != null && videoEncoderConfiguration.Resolution.Width != 0 && videoEncoderConfiguration.Resolution.Height != 0)
            {
                ReadEncoderConfiguration(caps, videoEncoderConfiguration);
            }
        }



        // Считать параметры видеоэнокдеров из профилей, для которых нет конфигурации
        var lastProfile = profiles.Last();

        // Each queued configuration is first added to the last profile, because the options
        // request needs a profile that uses it. The && short-circuits, so options are requested
        // only if adding succeeded.
        foreach (var videoConfiguration in videoConfigurations)
        {
            bool optionsRead = runner.ExecuteRequest(factory =>
            {
                using (var client = factory.MediaClient())
                    client.AddVideoEncoderConfiguration(lastProfile.token, videoConfiguration.token);
            }) && runner.ExecuteRequest(factory =>
            {
                using (var client = factory.MediaClient())
                {
                    var cfgOptions = client.GetVideoEncoderConfigurationOptions(videoConfiguration.token, lastProfile.token);
                    ReadVideoEncoderConfigurationOptions(caps, videoConfiguration.token, cfgOptions);
                }
            });

            // In this loop the configuration's current resolution is used only when adding it or
            // reading its options failed, and only when that resolution is non-zero.
            if (!optionsRead && videoConfiguration.Resolution != null && videoConfiguration.Resolution.Width != 0 && videoConfiguration.Resolution.Height != 0)
            {
                ReadEncoderConfiguration(caps, videoConfiguration);
            }
        }




        // With no codec found there is nothing usable to stream, so the whole result is null
        // instead of a partly filled object.
        if (caps.H264Configuration == null && caps.MjpegConfiguration == null && caps.Mpeg4Configuration == null)
        {
            return null;
        }


        VideoSourceConfiguration[] videoSourceConfigurations = null;
        // Throwing inside the lambda makes an empty source list take the same path as a failed
        // request, so ChannelsCount keeps its default.
        if (runner.ExecuteRequest(factory =>
        {
            using (var client = factory.MediaClient())
            {
                videoSourceConfigurations = client.GetVideoSourceConfigurations();
                if (videoSourceConfigurations == null || videoSourceConfigurations.Length == 0)
                    throw new OnvifException("Не удалось получить видеоисточники");
            }
        }))
            caps.ChannelsCount = (from vec in videoSourceConfigurations
                                  group vec by vec.SourceToken).Count();

        // Multi-channel cameras need two profiles per channel for an alternative stream. For
        // example, 2 channels and 3 profiles give 3 < 4, so it is false, while a single-channel
        // camera always gets true.
        if (caps.ChannelsCount > 1 && profiles.Length < (caps.ChannelsCount * 2))
            caps.AlternativeStreamInMultiChannelMode = false;
        else
            caps.AlternativeStreamInMultiChannelMode = true;


        AudioSourceConfiguration[] audioSourceConfigurations = null;
        // Audio is reported only when the request succeeds and returns at least one audio source.
        if (runner.ExecuteRequest(factory =>
        {
            using (var client = factory.MediaClient())
                audioSourceConfigurations = client.GetAudioSourceConfigurations();
        }) && audioSourceConfigurations != null && audioSourceConfigurations.Length > 0)
        {
            caps.SupportsAudio = true;
        }



        if (ptzSupported)
        {
            // Считать параметры PTZ
            MideDor.OnvifPtz.PTZConfiguration[] ptzConfigurations = null;
            // This call uses session.PTZClient(), not the factory, and relies on PtzUri set during
            // the capability step. One or more configurations set SupportPtz.
            if (runner.ExecuteRequest(factory =>
            {
                using (var client = session.PTZClient())
                    ptzConfigurations = client.GetConfigurations();
            }) && ptzConfigurations != null && ptzConfigurations.Length > 0)
            {
                caps.SupportPtz = true;
            }
        }

        return caps;
    }


    /// <summary>
    /// Adds the configuration's single current resolution to the codec map under its token. H264
    /// and MPEG4 are chosen by non-null codec sections and JPEG by the Encoding value, so one
    /// configuration can land in more than one map. The caller ensures Resolution is non-null and
    /// non-zero.
    /// </summary>
    static void ReadEncoderConfiguration(OnvifDeviceCapabilities caps, VideoEncoderConfiguration videoEncoderConfiguration)
    {
        #region H264, MPEG4

        if (videoEncoderConfiguration.H264 != null)
        {
            if (caps.H264Configuration == null)
                caps.H264Configuration = new OnvifVideoConfiguration();

            // Each token gets its own list, created on first sight, and an equal width and height
            // pair is never stored twice.
            if (!caps.H264Configuration.VideoEncoderResolutionsMap.ContainsKey(videoEncoderConfiguration.token))
            {

                var resolutions = new List<OnvifVideoSourceResolution>
                {
                    new OnvifVideoSourceResolution(videoEncoderConfiguration.Resolution.Width, videoEncoderConfiguration.Resolution.Height)
                };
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
                caps.Mpeg4Configuration = new OnvifVideoConfiguration();

            if (!caps.Mpeg4Configuration.VideoEncoderResolutionsMap.ContainsKey(videoEncoderConfiguration.token))
            {
                var resolutions = new List<OnvifVideoSourceResolution>
                {
                    new OnvifVideoSourceResolution(videoEncoderConfiguration.Resolution.Width, videoEncoderConfiguration.Resolution.Height)
                };
                caps.Mpeg4Configuration.VideoEncoderResolutionsMap.Add(videoEncoderConfiguration.token, resolutions);
            }
            else if (!caps.Mpeg4Configuration.VideoEncoderResolutionsMap[videoEncoderConfiguration.token].Any(x => x.Wdith == videoEncoderConfiguration.Resolution.Width && x.Height == videoEncoderConfiguration.Resolution.Height))
            {
                caps.Mpeg4Configuration.VideoEncoderResolutionsMap[videoEncoderConfiguration.token].Add(new OnvifVideoSourceResolution(videoEncoderConfiguration.Resolution.Width, videoEncoderConfiguration.Resolution.Height));
            }
        }

        #endregion

        #region JPEG

        // JPEG is chosen by the Encoding field instead of a sub-object as in the two codecs above.
        if (videoEncoderConfiguration.Encoding == VideoEncoding.JPEG)
        {
            if (caps.MjpegConfiguration == null)
                caps.MjpegConfiguration = new OnvifVideoConfiguration();

            if (!caps.MjpegConfiguration.VideoEncoderResolutionsMap.ContainsKey(videoEncoderConfiguration.token))
            {
                var resolutions = new List<OnvifVideoSourceResolution>
                {
                    new OnvifVideoSourceResolution(videoEncoderConfiguration.Resolution.Width, videoEncoderConfiguration.Resolution.Height)
                };
                caps.MjpegConfiguration.VideoEncoderResolutionsMap.Add(videoEncoderConfiguration.token, resolutions);
            }
            else if (!caps.MjpegConfiguration.VideoEncoderResolutionsMap[videoEncoderConfiguration.token].Any(x => x.Wdith == videoEncoderConfiguration.Resolution.Width && x.Height == videoEncoderConfiguration.Resolution.Height))
            {
                caps.MjpegConfiguration.VideoEncoderResolutionsMap[videoEncoderConfiguration.token].Add(new OnvifVideoSourceResolution(videoEncoderConfiguration.Resolution.Width, videoEncoderConfiguration.Resolution.Height));
            }
        }
        #endregion

    }


    /// <summary>
    /// Copies every available resolution, plus frame-rate and GOV ranges, from the options into
    /// caps for each codec the options offer. The token is checked for the names H264, MPEG and
    /// JPEG, ignoring case, and a token naming one codec blocks the other two branches. A token
    /// naming none lets every offered codec through. Callers pass only non-empty tokens.
    /// </summary>
    static void ReadVideoEncoderConfigurationOptions(OnvifDeviceCapabilities caps, string videoEncoderToken, VideoEncoderConfigurationOptions videoEncoderConfigurationOptions)
    {
        // ToUpper makes the match case-insensitive, e.g. "h264_main" becomes "H264_MAIN" and sets
        // only h264.
        var str = videoEncoderToken.ToUpper();

        var h264 = str.Contains("H264");
        var mpeg4 = str.Contains("MPEG");
        var mjpeg = str.Contains("JPEG");

        #region JPEG
        // ResolutionsAvailable is read without a null check, so a JPEG section must carry that
        // array.
        if (videoEncoderConfigurationOptions.JPEG != null
            && videoEncoderConfigurationOptions.JPEG.ResolutionsAvailable.Length > 0
            && !h264 && !mpeg4)
        {
            foreach (var resolution in videoEncoderConfigurationOptions.JPEG.ResolutionsAvailable)
            {
                if (caps.MjpegConfiguration == null)
                    caps.MjpegConfiguration = new OnvifVideoConfiguration();
                if (!caps.MjpegConfiguration.VideoEncoderResolutionsMap.ContainsKey(videoEncoderToken))
                {
                    var resolutions = new List<OnvifVideoSourceResolution>
                    {
                        new OnvifVideoSourceResolution(resolution.Width, resolution.Height)
                    };
                    caps.MjpegConfiguration.VideoEncoderResolutionsMap.Add(videoEncoderToken, resolutions);
                }
                else if (!caps.MjpegConfiguration.VideoEncoderResolutionsMap[videoEncoderToken].Any(x => x.Wdith == resolution.Width && x.Height == resolution.Height))
                {
                    caps.MjpegConfiguration.VideoEncoderResolutionsMap[videoEncoderToken].Add(new OnvifVideoSourceResolution(resolution.Width, resolution.Height));
                }
                // The range is taken from the options on each pass through the loop; with several
                // encoders, the last one read sets MjpegConfiguration.FrameRateRange.
                var frameRateRange = videoEncoderConfigurationOptions.JPEG.FrameRateRange;
                if (frameRateRange != null)
                    caps.MjpegConfiguration.FrameRateRange = new IntRange(frameRateRange.Min, frameRateRange.Max);
            }
        }
        #endregion


        #region MPEG4
        // "MPEG" also matches tokens such as "MPEG4", while "MJPEG" does not contain it, so an
        // MJPEG token is blocked here only by the mjpeg flag.
        if (videoEncoderConfigurationOptions.MPEG4 != null
            && videoEncoderConfigurationOptions.MPEG4.ResolutionsAvailable.Length > 0
            && !mjpeg && !h264)
        {
            foreach (var resolution in videoEncoderConfigurationOptions.MPEG4.ResolutionsAvailable)
            {

                if (caps.Mpeg4Configuration == null)
                    caps.Mpeg4Configuration = new OnvifVideoConfiguration();
                if (!caps.Mpeg4Configuration.VideoEncoderResolutionsMap.ContainsKey(videoEncoderToken))
                {
                    var resolutions = new List<OnvifVideoSourceResolution>
                    {
                        new OnvifVideoSourceResolution(resolution.Width, resolution.Height)
                    };
                    caps.Mpeg4Configuration.VideoEncoderResolutionsMap.Add(videoEncoderToken, resolutions);
                }
                else if (!caps.Mpeg4Configuration.VideoEncoderResolutionsMap[videoEncoderToken].Any(x => x.Wdith == resolution.Width && x.Height == resolution.Height))
                {
                    caps.Mpeg4Configuration.VideoEncoderResolutionsMap[videoEncoderToken].Add(new OnvifVideoSourceResolution(resolution.Width, resolution.Height));
                }
            }
            // Frame-rate and GOV ranges are read once per options set after the loop. Like the
            // resolutions, each new encoder replaces the codec's previous ranges instead of
            // merging them.
            var frameRateRange = videoEncoderConfigurationOptions.MPEG4.FrameRateRange;
            if (frameRateRange != null)
                caps.Mpeg4Configuration.FrameRateRange = new IntRange(frameRateRange.Min, frameRateRange.Max);
            var govLengthRange = videoEncoderConfigurationOptions.MPEG4.GovLengthRange;
            if (govLengthRange != null)
                caps.Mpeg4Configuration.GovLengthRange = new IntRange(govLengthRange.Min, govLengthRange.Max);
        }
        #endregion

        #region H264
        // The H264 branch follows the same per-token rules as MPEG4, and a token naming JPEG or
        // MPEG keeps H264 options out.
        if (videoEncoderConfigurationOptions.H264 != null
            && videoEncoderConfigurationOptions.H264.ResolutionsAvailable.Length > 0
            && !mjpeg && !mpeg4)
        {
            foreach (var resolution in videoEncoderConfigurationOptions.H264.ResolutionsAvailable)
            {
                if (caps.H264Configuration == null)
                    caps.H264Configuration = new OnvifVideoConfiguration();
                if (!caps.H264Configuration.VideoEncoderResolutionsMap.ContainsKey(videoEncoderToken))
                {
                    var resolutions = new List<OnvifVideoSourceResolution>
                    {
                        new OnvifVideoSourceResolution(resolution.Width, resolution.Height)
                    };
                    caps.H264Configuration.VideoEncoderResolutionsMap.Add(videoEncoderToken, resolutions);
                }
                else if (!caps.H264Configuration.VideoEncoderResolutionsMap[videoEncoderToken].Any(x => x.Wdith == resolution.Width && x.Height == resolution.Height))
                {
                    caps.H264Configuration.VideoEncoderResolutionsMap[videoEncoderToken].Add(new OnvifVideoSourceResolution(resolution.Width, resolution.Height));
                }
            }
            // The loop above has already created H264Configuration, since the length check
            // guarantees at least one resolution, so assigning the ranges here cannot hit a null
            // configuration.
            var frameRateRange = videoEncoderConfigurationOptions.H264.FrameRateRange;
            if (frameRateRange != null)
                caps.H264Configuration.FrameRateRange = new IntRange(frameRateRange.Min, frameRateRange.Max);
            var govLengthRange = videoEncoderConfigurationOptions.H264.GovLengthRange;
            if (govLengthRange != null)
                caps.H264Configuration.GovLengthRange = new IntRange(govLengthRange.Min, govLengthRange.Max);
        }
        #endregion
    }

}
