/*
 * Configures an ONVIF camera's media profile for one of up to two sub-streams and obtains the RTSP
 * address to read that stream from. ConfigureConnection runs the whole chain: base preparation,
 * then choosing a profile, choosing and tuning a video encoder, optionally attaching audio, and
 * finally requesting a stream URI for the chosen profile. The chosen profile is kept in _profile,
 * which every later step reads, so the steps must run in that order. Two static caches keyed by
 * the device service URL record which profile and encoder token each stream type has taken, so the
 * main and alternative streams of one device avoid picking the same ones. Every camera request
 * goes through Invoker.TryExecute with a media client created for that call; most failures are
 * logged and tolerated, while missing essentials raise OnvifException.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Gardalor;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;
using MideDor.OnvifMedia;
using MideDor.DevCon.Onvif.Exceptions;
using ConnectionType = Basic.Protocols.RtspRtp.Rtsp.ConnectionType;
using Profile = MideDor.OnvifMedia.Profile;
using VideoSourceConfiguration = MideDor.OnvifMedia.VideoSourceConfiguration;
using TransportProtocol = MideDor.OnvifMedia.TransportProtocol;

internal class OnvifFrameProvider2 : OnvifDeviceBase
{
    /// <summary>
    /// Maps the requested RTSP connection type to the ONVIF transport asked for in GetStreamUri;
    /// any connection type not listed here falls back to RTSP in RequestStreamUri.
    /// </summary>
    static readonly Dictionary<ConnectionType, TransportProtocol> TransportProtocols = new Dictionary<ConnectionType, TransportProtocol>
    {
        { ConnectionType.Udp, TransportProtocol.UDP }, 
        { ConnectionType.RtspOverTcp, TransportProtocol.RTSP }, 
        { ConnectionType.RtspOverHttp, TransportProtocol.HTTP }, 
    };
    /// <summary>
    /// Shared by all instances: device service URL to the profile token each stream type currently
    /// holds. SelectSuitableProfile reads the other stream's entry to exclude that profile, and
    /// ChooseProfile and SelectSuitableProfile write their own entry.
    /// </summary>
    static readonly ConcurrentDictionary<string, ConcurrentDictionary<StreamTypes, string>> PickedProfileTokens
        = new ConcurrentDictionary<string, ConcurrentDictionary<StreamTypes, string>>();
    /// <summary>
    /// Same idea as the profile cache but for video encoder tokens, so two streams of one device do
    /// not configure the same encoder. Unlike the profile cache it is a plain dictionary, guarded
    /// by a lock only while the per-device entry is looked up or created.
    /// </summary>
    static readonly Dictionary<string, Dictionary<StreamTypes, string>> PickedEncoderTokens
        = new Dictionary<string, Dictionary<StreamTypes, string>>();
    /// <summary>
    /// Profile chosen by ChooseProfile in ConfigureMedia; the video, audio and stream-URI steps all
    /// read it, so it must be set before any of them runs.
    /// </summary>
    Profile _profile;
    string _rtspMediaPath;
    /// <summary>
    /// Filled only by RequestStreamUri from the host part of the URI the camera returns, falling
    /// back to the whole path after the scheme when no host part is found.
    /// </summary>
    public string RtspMediaPath
    {
        get { return _rtspMediaPath; }
        private set { _rtspMediaPath = value; }
    }
    int _rtspPort;
    /// <summary>
    /// Filled only by RequestStreamUri; defaults to 554, the standard RTSP port, when the URI
    /// carries no parseable port.
    /// </summary>
    public int RtspPort
    {
        get { return _rtspPort; }
        private set { _rtspPort = value; }
    }
    public OnvifFrameProvider2(ConnectionParameters conParams, SubStreamParameters[] subParams, bool isAlternativeStream, bool isUsingOnlyExternalPort)
        : base(conParams, subParams, isAlternativeStream, isUsingOnlyExternalPort)
    {
    }
    /// <summary>
    /// PrepareConnection must come first; ConfigureMedia then sets _profile, which RequestStreamUri
    /// needs to ask for the stream URI.
    /// </summary>
    public void ConfigureConnection(ConnectionType connectionType)
    {
        PrepareConnection();
        ConfigureMedia();
        RequestStreamUri(connectionType);
    }
    /// <summary>
    /// Clears only this stream type's entries for this device in both shared caches, so the next
    /// selection for this stream starts fresh while the other stream's picks stay reserved.
    /// </summary>
    public void ResetStreamTokenCaches()
    {
        ConcurrentDictionary<StreamTypes, string> profileTokens = GetPickedProfileTokens();
        profileTokens[MySubStreamParameters.StreamType] = null;
        Dictionary<StreamTypes, string> encoderTokens = GetPickedEncoderTokens();
        encoderTokens[MySubStreamParameters.StreamType] = null;
    }
    /// <summary>
    /// Never returns null: on a failed request a warning is logged and an empty list comes back,
    /// and a null reply from the camera also leaves the list empty.
    /// </summary>
    public List<Profile> GetProfiles()
    {
        var profiles = new List<Profile>();
        if (!Invoker.TryExecute(
            factory => { using (var client = factory.CreateMediaClient()) { var received = client.GetProfiles(); if (received != null) profiles.AddRange(received); } })) Logger.Warn("Не удалось получить профили устройства");
        return profiles;
    }
    /// <summary>
    /// GetOrAdd creates the per-device entry with both MainStream and AltStream keys present but
    /// null, so later indexing by either stream type finds a key.
    /// </summary>
    ConcurrentDictionary<StreamTypes, string> GetPickedProfileTokens()
    {
        var tokens = PickedProfileTokens.GetOrAdd(ServiceUrl,
            _ => new ConcurrentDictionary<StreamTypes, string> { [StreamTypes.MainStream] = null, [StreamTypes.AltStream] = null });
        return tokens;
    }
    /// <summary>
    /// Seeds one null entry for every StreamTypes value, so indexing the result by any stream type
    /// never misses a key.
    /// </summary>
    Dictionary<StreamTypes, string> GetPickedEncoderTokens()
    {
        Dictionary<StreamTypes, string> tokens;
        lock (PickedEncoderTokens)
        {
            if (!PickedEncoderTokens.TryGetValue(ServiceUrl, out tokens))
            {
                tokens = new Dictionary<StreamTypes, string>();
                foreach (StreamTypes streamType in Enum.GetValues(typeof(StreamTypes)))
                {
                    tokens.Add(streamType, null);
                }
                PickedEncoderTokens.Add(ServiceUrl, tokens);
            }
        }
        return tokens;
    }
    /// <summary>
    /// Picks the video source to attach: on a multi-channel server the channel number is 1-based,
    /// so ChannelNum 2 with four sources uses index 1; otherwise the first source is used. Returns
    /// silently after a warning if the source list cannot be read.
    /// </summary>
    void AttachVideoSource(Profile profile)
    {
        VideoSourceConfiguration[] videoSourceConfigurations;
        if (!TryGetVideoSourceConfigurations(out videoSourceConfigurations))
        {
            Logger.Warn("Не удалось получить список видеоисточников.");
            return;
        }
        VideoSourceConfiguration vConf;
        if (ConParams.IsMultiChannelServer)
        {
            var vConfInd = ConParams.ChannelNum - 1;
            if (ConParams.ChannelNum > videoSourceConfigurations.Length)
            {
                throw new OnvifException("Указан неверный номер канала");
            }
            vConf = videoSourceConfigurations[vConfInd];
        }
        else
        {
            vConf = videoSourceConfigurations[0];
        }
        // The profile object is updated locally only when the camera accepted the attachment, so a
        // later null VideoSourceConfiguration still means nothing is attached.
        if (!Invoker.TryExecute(
            factory => { using (var client = factory.CreateMediaClient()) { client.AddVideoSourceConfiguration(profile.token, vConf.token); }})) Logger.Warn("Не удалось прикрепить конфигурацию видеоисточника");
        else profile.VideoSourceConfiguration = vConf;
    }
    /// <summary>
    /// Chooses a profile for this stream while keeping the other stream's profile off limits, and
    /// records the choice in the shared profile cache before returning. Falls back to a
    /// self-created profile whenever the camera offers nothing usable, so the result is never null
    /// unless creation throws.
    /// </summary>
    Profile SelectSuitableProfile(List<Profile> profiles)
    {
        Profile profileToSet = null;
        var strPickedProfileTokens = GetPickedProfileTokens();
        // Two sub-streams need two profiles; if the camera has fewer, a dedicated profile is
        // created up front and joins the candidate list.
        var profilesCount = HasMultipleSubStreams ? 2 : 1;
        if (profiles.Count < profilesCount)
        {
            profileToSet = CreateOwnProfile();
            profiles.Add(profileToSet);
        }
        // This stream's own previous pick is dropped first so it does not count as taken; only the
        // other stream's token is excluded below.
        strPickedProfileTokens[MySubStreamParameters.StreamType] = null;
        var strProfToki = strPickedProfileTokens[OtherSubStreamParameters.StreamType];

        IEnumerable<Profile> remainingProfiles;
        if (string.IsNullOrEmpty(strProfToki))
        {
            remainingProfiles = profiles;
        }
        else
        {
            remainingProfiles = profiles.Where(p => p.token != strProfToki);                
        }

        if (ConParams.IsMultiChannelServer)
        {
            remainingProfiles = FilterChannelProfiles(remainingProfiles);
        }

        var suitableProfileAfterFiltering = remainingProfiles
            .Where(MatchesStreamFormat).ToList();

        // True when exactly one profile matches, both streams want the same format and the other
        // stream has not picked yet. That single match is then left for the other stream, and the
        // search widens to every profile whose encoder can produce the format.
        var fixedOtherStreamProfile = suitableProfileAfterFiltering.Count == 1 && HasMultipleSubStreams
            && OtherSubStreamParameters.StreamFormat == MySubStreamParameters.StreamFormat && string.IsNullOrEmpty(strProfToki);
       
        // The widened search runs over the full profile list rather than the channel-filtered one,
        // still excluding the other stream's profile, and costs one options request per profile
        // with an encoder.
        if (!suitableProfileAfterFiltering.Any() || fixedOtherStreamProfile)
        {
            //если не нашли профиль с совпадающим типом кодирования ставим тот что есть.
            suitableProfileAfterFiltering = FilterProfilesByEncoderOptions(profiles)
                .Where(p => p.token != strProfToki).ToList();
        }
        if (suitableProfileAfterFiltering.Any())
        {
            if (MySubStreamParameters.OnvifSubParameters == null)
            {
                if (suitableProfileAfterFiltering.Count == 1)
                {
                    profileToSet = suitableProfileAfterFiltering.First();
                }
                else
                {
                    // The main stream takes the largest frame area: 1920x1080 (2073600) beats
                    // 1280x720 (921600).
                    if (MySubStreamParameters.StreamType == StreamTypes.MainStream)
                    {
                        profileToSet = suitableProfileAfterFiltering
                            .Select(x => new {Profile = x, Rating = ResolutionArea(x.VideoEncoderConfiguration.Resolution)})
                            .OrderByDescending(x => x.Rating).First().Profile;
                    }
                    else
                    {
                        // The alternative stream takes the resolution nearest to 640x480 by
                        // squared distance: 640x360 scores 14400, 1280x720 scores 467200,
                        // 1920x1080 scores 1998400, so 640x360 wins.
                        var ratedProfile = suitableProfileAfterFiltering
                            .Where(p => p.token != strProfToki)
                            .Select(x => new { Profile = x, Rating = DistanceToVga(x.VideoEncoderConfiguration.Resolution) })
                            .OrderBy(x => x.Rating).FirstOrDefault();
                        if (ratedProfile != null)
                        {
                            profileToSet = ratedProfile.Profile;
                        }
                    }
                }
            }
            else
            {
                // With explicit ONVIF sub-parameters only the profile whose encoder token equals
                // the configured one is accepted; if none matches, a dedicated profile is created
                // below.
                var fixedProfileVideoEncoderToken = MySubStreamParameters.OnvifSubParameters.VideoEncoderToken;
                profileToSet = suitableProfileAfterFiltering.FirstOrDefault(p => p.VideoEncoderConfiguration?.token == fixedProfileVideoEncoderToken);
            }
        }
        if (profileToSet == null)
        {
            //если камера не передала походящих профилей, создаем профиль сами.
            profileToSet = CreateOwnProfile();
        }
        strPickedProfileTokens[MySubStreamParameters.StreamType] = profileToSet.token;
        return profileToSet;
    }
    /// <summary>
    /// Reuses a camera profile with the derived name if one exists, otherwise creates it, then
    /// attaches a video source and the first encoder whose encoding matches the stream format.
    /// Throws when the profile can be neither found nor created.
    /// </summary>
    Profile CreateOwnProfile()
    {
        Profile profileToSet = null;
        var isOk = Invoker.TryExecute(
            factory =>
            {
                using (var client = factory.CreateMediaClient())
                {
                    // The name depends on stream type and, on multi-channel servers, gets the
                    // channel number appended; the alternative stream on channel 3 becomes
                    // mcAltMediaProfile3. Reusing by name keeps repeated connections from creating
                    // duplicate profiles.
                    var profileName = MySubStreamParameters.StreamType == StreamTypes.MainStream ? "mcMediaProfile" : "mcAltMediaProfile";
                    if (ConParams.IsMultiChannelServer)
                    {
                        profileName = profileName + ConParams.ChannelNum;
                    }
                    var profiles = client.GetProfiles();
                    profileToSet = profiles.FirstOrDefault(p => p.Name == profileName) ?? client.CreateProfile(profileName, profileName);
                }
            });
        if (!isOk || profileToSet == null)
        {
            throw new OnvifException("Не удалось создать собственный профиль. Готовых профилей на камере нет.");
        }
        AttachVideoSource(profileToSet);
        var videoEncoders = GetVideoEncoderConfigurations();
        var encoder = videoEncoders?.FirstOrDefault(EncoderMatchesFormat);
        // The encoder is recorded on the local profile only when the camera accepted it; otherwise
        // the profile may be returned without a video encoder.
        if (encoder != null && AddVideoEncoder(profileToSet, encoder))
        {
            profileToSet.VideoEncoderConfiguration = encoder;
        }
        return profileToSet;
    }

    /// <summary>
    /// Keeps profiles whose current encoder, according to its options, offers a resolution list for
    /// the wanted format. Profiles without an encoder token, or whose options request fails, are
    /// dropped; an unsupported stream format throws.
    /// </summary>
    List<Profile> FilterProfilesByEncoderOptions(List<Profile> profilesOut)
    {
        //отфильтрует те профили, которые содержат V.E.C. со строками кодирования, отличными от MySubStreamParameters.StreamFormat
        var filteredProfiles = new List<Profile>();
        var profilesWithEncoder = profilesOut.Where(p => p.VideoEncoderConfiguration?.token != null);
        foreach (var p in profilesWithEncoder)
        {
            var encoder = GetEncoderOptions(p.token, p.VideoEncoderConfiguration.token);
            if (encoder == null) continue;
            switch (MySubStreamParameters.StreamFormat)
            {
                case VideoStreamFormats.Jpeg:
                    if (encoder.JPEG?.ResolutionsAvailable != null) filteredProfiles.Add(p); break;
                case VideoStreamFormats.Mpeg4:
                    if (encoder.MPEG4?.ResolutionsAvailable != null) filteredProfiles.Add(p); break;
                case VideoStreamFormats.H264:
                    if (encoder.H264?.ResolutionsAvailable != null) filteredProfiles.Add(p); break;
                default:
                    throw new ArgumentOutOfRangeException(string.Format("{0} is not supported encoding by ONVIF", MySubStreamParameters.StreamFormat));
            }
        }
        return filteredProfiles;
    }

    int ResolutionArea(VideoResolution resolution)
    {
        return resolution.Width * resolution.Height;
    }

    int DistanceToVga(VideoResolution resolution)
    {
        return (resolution.Width - 640) * (resolution.Width - 640) + (resolution.Height - 480)*(resolution.Height - 480);
    }

    /// <summary>
    /// Derives a GOV length of 1.5 times the frame rate, using integer division, clipped to the
    /// camera's range. For 25 fps the ideal is 37; with range 1..60 it returns 37, with max 30 it
    /// falls back to the frame rate 25, with max 20 it returns 20, and with min 50 it returns 50.
    /// </summary>
    static int RecalcGov(int desiredFps, Gardalor.Util.IntRange govRange)
    {
        var idealGov = desiredFps * 3/2;
        if (idealGov < govRange.Min) return govRange.Min;
        if (idealGov < govRange.Max) return idealGov;
        var secondAttempt = desiredFps;
        if (secondAttempt < govRange.Max) return secondAttempt;
        return govRange.Max;
    }

    /// <summary>
    /// Reports no change when the camera's own resolution is to be kept; a missing resolution on
    /// the encoder always counts as needing one.
    /// </summary>
    bool IsResolutionChangeRequired(VideoEncoderConfiguration config)
    {
        if (MySubStreamParameters.IsUsingCamResolutionSetting)
        {
            return false;
        }
        return config.Resolution == null 
            || config.Resolution.Width != MySubStreamParameters.VideoResolution.Width 
            || config.Resolution.Height != MySubStreamParameters.VideoResolution.Height;
    }

    /// <summary>
    /// Rewrites resolution, frame-rate limit, quality, encoding and GOV length on the encoder
    /// configuration according to the stream settings, collecting whether anything differs from the
    /// camera's state. The configuration is sent to the camera once, at the end, only if something
    /// changed.
    /// </summary>
    void ApplyEncoderSettings(VideoEncoderConfiguration config, VideoEncoderConfigurationOptions options)
    {
        // A change of encoding compared with the profile's current encoder forces a write even if
        // no other setting differs.
        var setCameraRequired = _profile.VideoEncoderConfiguration?.Encoding != config.Encoding;

        var onvifParam = MySubStreamParameters.OnvifSubParameters;

        if (!MySubStreamParameters.IsUsingCamResolutionSetting)
        {
            // An ONVIF resolution from the sub-parameters is applied as given, without checking it
            // against the encoder options.
            if (onvifParam != null)
            {
                //если флаг camResolution=0 и указан onvif параметр, берем resolution из onvif
                if (config.Resolution == null || config.Resolution.Width != onvifParam.Resolution.Wdith || config.Resolution.Height != onvifParam.Resolution.Height)
                {
                    setCameraRequired = true;
                    config.Resolution = new VideoResolution
                    {
                        Width = onvifParam.Resolution.Wdith,
                        Height = onvifParam.Resolution.Height
                    };
                }
            }
            else if (IsResolutionChangeRequired(config))
            {
                //если флаг camResolution=0 и не onvif параметр, берем resolution из настроек клиента
                setCameraRequired = true;
                var reqRes = new VideoResolution { Width = MySubStreamParameters.VideoResolution.Width, Height = MySubStreamParameters.VideoResolution.Height };
                VideoResolution[] vrsAvailable;

                // The resolution list follows the configuration's current Encoding; the target
                // encoding from the stream settings is written only further down.
                switch (config.Encoding)
                {
                    case VideoEncoding.JPEG:
                        vrsAvailable = options.JPEG.ResolutionsAvailable; break;
                    case VideoEncoding.MPEG4:
                        vrsAvailable = options.MPEG4.ResolutionsAvailable; break;
                    case VideoEncoding.H264:
                        vrsAvailable = options.H264.ResolutionsAvailable; break;
                    default:
                        throw new ArgumentOutOfRangeException(string.Format("{0} is not valid encoding for ONVIF", config.Encoding));
                }

                // The requested size is not sent as is; it is replaced by the nearest size the
                // encoder advertises for that encoding.
                var nearestResOfAvailable = FindNearestResolution(reqRes, vrsAvailable);

                config.Resolution = nearestResOfAvailable;
            }
        }

        // The comparison uses the requested rate before clamping; the clamped value is what gets
        // written. With a range of 5..25 a request for 30 fps stores 25.
        if (!MySubStreamParameters.IsUsingCamFrameRateSetting)
        {
            var videoRateControl = config.RateControl ?? new VideoRateControl();
            var idealFps = MySubStreamParameters.LiveFrameRate;
            if (videoRateControl.FrameRateLimit != idealFps)
            {
                setCameraRequired = true;
                if (onvifParam?.FrameRateRange != null)
                {
                    if (idealFps > onvifParam.FrameRateRange.Max)
                    {
                        idealFps = onvifParam.FrameRateRange.Max;
                    }
                    else if (idealFps < onvifParam.FrameRateRange.Min)
                    {
                        idealFps = onvifParam.FrameRateRange.Min;
                    }
                }
                videoRateControl.FrameRateLimit = idealFps;
                config.RateControl = videoRateControl;
            }
        }

        if (!MySubStreamParameters.IsUsingCamCompressionSetting)
        {
            // Options are null when the encoder came straight from the profile, so they are
            // fetched here only when quality has to be computed.
            if (options == null)
            {
                options = GetEncoderOptions(_profile.token, config.token);
                if (options == null)
                {
                    Logger.Warn(string.Format("Не удалось получить опции видео энкодера: {0}", config.token));
                }
            }

            if (options != null)
            {
                var range = MySubStreamParameters.CompressionRange;
                // Inverts the compression level so that more compression means lower quality: with
                // a range of 0..10, level 3 becomes 7 before being scaled into the camera's
                // quality range.
                var converted = range.MaxValue - MySubStreamParameters.CompressionLevel;

                // A camera that reports no quality range is treated as offering 0 to 100.
                var qualityRange = options.QualityRange ?? new IntRange { Max = 100, Min = 0 };

                var value = (float) RangeMapper.Scale(converted, range.MinValue, range.MaxValue, qualityRange.Min, qualityRange.Max);
                // Differences of up to 1 are ignored, so rounding between the two scales does not
                // trigger a camera write on every connect.
                if (Math.Abs(config.Quality - value) > 1f)
                {
                    setCameraRequired = true;
                    config.Quality = value;
                }
            }
        }

        // The target encoding is set unconditionally; whether it differs was already captured at
        // the start through setCameraRequired.
        config.Encoding = VideoFormatConverter.ConvertFormat(MySubStreamParameters.StreamFormat);

        if (onvifParam != null)
        {
            // GOV length is only adjusted for a single-stream setup or for the alternative stream,
            // and only when a non-zero GOV range is configured; a main stream running beside an
            // alternative one keeps the camera's GOV.
            if (!HasMultipleSubStreams || MySubStreamParameters.StreamType == StreamTypes.AltStream)
            {
                if (!MySubStreamParameters.IsUsingCamFrameRateSetting && onvifParam.GovRange != null && onvifParam.GovRange.Max != 0)
                {
                    setCameraRequired = true;
                    var idealFps = MySubStreamParameters.LiveFrameRate;
                    if (onvifParam.FrameRateRange != null)
                    {
                        if (idealFps > onvifParam.FrameRateRange.Max)
                        {
                            idealFps = onvifParam.FrameRateRange.Max;
                        }
                        else if (idealFps < onvifParam.FrameRateRange.Min)
                        {
                            idealFps = onvifParam.FrameRateRange.Min;
                        }
                    }
                    // Only H.264 and MPEG-4 carry a GOV length; for JPEG nothing is written here,
                    // although the write is still flagged.
                    if (config.Encoding == VideoEncoding.H264)
                    {
                        if (config.H264 == null)
                        {
                            config.H264 = new H264Configuration();
                        }

                        config.H264.GovLength = RecalcGov(idealFps, onvifParam.GovRange);
                    }
                    else if (config.Encoding == VideoEncoding.MPEG4)
                    {
                        if (config.MPEG4 == null)
                        {
                            config.MPEG4 = new Mpeg4Configuration();
                        }

                        config.MPEG4.GovLength = RecalcGov(idealFps, onvifParam.GovRange);
                    }
                }
            }
        }
        if (setCameraRequired)
        {
            // The second argument is ONVIF's ForcePersistence flag, passed as false; a failed
            // write is logged and configuration continues.
            if (!SetEncoderConfiguration(config))
            {
                Logger.Warn("Не удалось применить настройки энкодера");
            }
        }
    }
    /// <summary>
    /// Looks for a video encoder that produces the wanted format, preferring an exact resolution
    /// match, and avoids the encoder the other stream holds. Options are returned only when the
    /// fallback loop fetched them, so a match found by the quick pass comes back with null options.
    /// </summary>
    VideoEncoderConfiguration PickVideoEncoder(out VideoEncoderConfigurationOptions options)
    {
        options = null;
        VideoEncoderConfiguration output = null;
        var videoEncoders = GetVideoEncoderConfigurations();
        if (videoEncoders != null)
        {
            //то, что выбрано ко второму потоку
            var strPickedEncoderTokens = GetPickedEncoderTokens();
            // An empty or missing token for the other stream means nothing is reserved and every
            // encoder stays a candidate.
            var strEncToki = strPickedEncoderTokens[OtherSubStreamParameters.StreamType];
            
            List<VideoEncoderConfiguration> remainingEncoders;
            if (string.IsNullOrEmpty(strEncToki))
            {
                remainingEncoders = videoEncoders.ToList();
            }
            else
            {
                remainingEncoders = videoEncoders.Where(x => x.token != strEncToki).ToList();
            }

            if (ConParams.IsMultiChannelServer && _profile.VideoEncoderConfiguration != null)
            {
                // Takes the first run of digits in the profile's encoder token as a channel
                // marker; with a token such as VideoEncoder_3, encoders whose tokens contain 3 are
                // moved to the front. OrderBy sorts false before true and keeps the original order
                // among equals.
                var channelDigits = Regex.Match(_profile.VideoEncoderConfiguration.token, @"\d+").ToString();
                if (!string.IsNullOrEmpty(channelDigits))
                {
                    remainingEncoders = remainingEncoders.OrderBy(x => !x.token.Contains(channelDigits)).ToList();
                }
            }
            if (!MySubStreamParameters.IsUsingCamResolutionSetting)
            {
                output = remainingEncoders.FirstOrDefault(EncoderMatchesFormatAndResolution);
            }
            else
            {
                output = remainingEncoders.FirstOrDefault(EncoderMatchesFormat);
            }
            if (output == null)
            {
                if (_profile.VideoEncoderConfiguration != null)
                {
                    // Puts the profile's own encoder first, since false sorts before true, so it
                    // is tried before the others.
                    remainingEncoders =
                        remainingEncoders.OrderBy(IsNotProfileEncoder).ToList();
                }
                // Each candidate costs one options request. The encoding is set on the in-memory
                // encoder object as soon as its options support the wanted format, even if the
                // encoder is not chosen in the end.
                foreach (var videoEncoder in remainingEncoders)
                {
                    options = GetEncoderOptions(_profile.token, videoEncoder.token);
                    if (options == null)
                    {
                        Logger.Warn(string.Format("Не удалось получить опции видео энкодера: {0}", videoEncoder.token));
                        continue;
                    }
                    VideoResolution[] vrs;
                    if (options.H264 != null && MySubStreamParameters.StreamFormat == VideoStreamFormats.H264)
                    {
                        videoEncoder.Encoding = VideoEncoding.H264;
                        vrs = options.H264.ResolutionsAvailable;
                    }
                    else if (options.JPEG != null && MySubStreamParameters.StreamFormat == VideoStreamFormats.Jpeg)
                    {
                        videoEncoder.Encoding = VideoEncoding.JPEG;
                        vrs = options.JPEG.ResolutionsAvailable;
                    }
                    else if (options.MPEG4 != null && MySubStreamParameters.StreamFormat == VideoStreamFormats.Mpeg4)
                    {
                        videoEncoder.Encoding = VideoEncoding.MPEG4;
                        vrs = options.MPEG4.ResolutionsAvailable;
                    }
                    else
                    {
                        continue;
                    }
                    // When the camera's resolution is kept, the first encoder supporting the
                    // format is accepted; otherwise its advertised resolutions must include the
                    // requested size exactly.
                    if (!MySubStreamParameters.IsUsingCamResolutionSetting)
                    {
                        if (vrs != null && vrs.Any(v => v.Width == MySubStreamParameters.VideoResolution.Width && v.Height == MySubStreamParameters.VideoResolution.Height))
                        {
                            output = videoEncoder;
                            break;
                        }
                    }
                    else
                    {
                        output = videoEncoder;
                        break;
                    }
                    // With a single candidate that supports the format, it is accepted even
                    // without an exact resolution match; ApplyEncoderSettings later moves it to
                    // the nearest available size.
                    if (remainingEncoders.Count == 1 && vrs != null)
                    {
                        output = videoEncoder;
                    }                            
                }
            }
        }
        return output;
    }
    /// <summary>
    /// Picks the advertised size with the smallest sum of width and height differences. For a
    /// request of 1920x1080, 1280x720 scores 1000 and 2048x1536 scores 584, so 2048x1536 is
    /// returned. Ties keep the earlier entry, and an empty list returns the request itself.
    /// </summary>
    static VideoResolution FindNearestResolution(VideoResolution requested, VideoResolution[] available)
    {
        var indexOfNearestResolution = 0;
        var nearestDiagonalDistance = Double.MaxValue;
        for (int i = 0; i < available.Length; i++)
        {
            var currentRes = available[i];
            var currentDistance = Math.Abs(currentRes.Width-requested.Width)+Math.Abs(currentRes.Height-requested.Height);
            if (currentDistance < nearestDiagonalDistance)
            {
                nearestDiagonalDistance = currentDistance;
                indexOfNearestResolution = i;
            }
        }
        var output = available.Any() ? available[indexOfNearestResolution] : requested;
        return output;
    }

    /// <summary>
    /// Makes sure the profile has a video source, selects the encoder configuration to use and
    /// passes it to ApplyEncoderSettings.
    /// </summary>
    void ConfigureVideoEncoder()
    {
        if (_profile.VideoSourceConfiguration == null)
        {
            AttachVideoSource(_profile);
        }
        VideoEncoderConfiguration vConf;
        VideoEncoderConfigurationOptions options = null;

        //бывает специфичный формат онвифа, который в камере для 2го потока задают видеоэнкодер (к которуму принадлежит субпрофиль с опциями кодирования OnvifVideoMediaSubProfile) и разрешение
        if (!string.IsNullOrEmpty(MySubStreamParameters.OnvifSubParameters?.VideoEncoderToken))
        {
            //for special profiles only
            if (_profile.VideoEncoderConfiguration == null || (_profile.VideoEncoderConfiguration.token != MySubStreamParameters.OnvifSubParameters.VideoEncoderToken))
            {
                var allEncoders = GetVideoEncoderConfigurations();
                if (allEncoders == null)
                {
                    throw new OnvifException("Не удалось получить список видеоэнкодеров");
                }

                // On this path the encoder token cache is not read or updated, so the configured
                // token is used even if the other stream holds it.
                vConf = allEncoders.FirstOrDefault(encoder => encoder.token == MySubStreamParameters.OnvifSubParameters.VideoEncoderToken);
                if (vConf == null)
                {
                    throw new OnvifException(string.Format("Не удалось найти конфигурацию видео энкодера по заданному токену: {0}", MySubStreamParameters.OnvifSubParameters.VideoEncoderToken));
                }
            }
            else
            {
                vConf = _profile.VideoEncoderConfiguration;
            }
        }
        else
        {
            var strPickedEncTokens = GetPickedEncoderTokens();
            //чистим основной поток.
            strPickedEncTokens[MySubStreamParameters.StreamType] = null;

            // If the profile has no video encoder this value is null, the comparison fails and a
            // full encoder search runs.
            var profEncToki = _profile.VideoEncoderConfiguration?.Encoding;
            if (profEncToki == VideoFormatConverter.ConvertFormat(MySubStreamParameters.StreamFormat))
            {
                if (_profile.VideoEncoderConfiguration?.token != strPickedEncTokens[OtherSubStreamParameters.StreamType])
                {
                    // The profile's encoder is kept when it already has the right format and
                    // resolution; otherwise a search runs, and if that finds nothing the profile's
                    // own encoder is used anyway with freshly fetched options.
                    vConf = IsResolutionChangeRequired(_profile.VideoEncoderConfiguration) ? PickVideoEncoder(out options) : _profile.VideoEncoderConfiguration;
                    if (vConf == null)
                    {
                        // vConf была null, потому возвращаем тот, котрый профайл прислал
                        vConf = _profile.VideoEncoderConfiguration;
                        //и в обоих случаях получаем опции для этого кодера
                        options = GetEncoderOptions(_profile.token,
                            _profile.VideoEncoderConfiguration.token);
                    }
                }
                else
                {
                    //пихается профиль, который уже взят под второй поток
                    vConf = PickVideoEncoder(out options);
                }
            }
            else
            {
                //очень долгое занятие
                vConf = PickVideoEncoder(out options);
            }
            // Throws instead of continuing without an encoder, because the stream cannot be
            // configured without one; the cache entry is therefore written only for a real
            // encoder.
            if (vConf == null)
            {
                throw new OnvifException(string.Format("Невозможно подобрать подходящий энкодер при заданном формате {0}", MySubStreamParameters.StreamFormat));
            }

            //бывает что это надо именно здесь.
            strPickedEncTokens[MySubStreamParameters.StreamType] = vConf.token;
        }

        ApplyEncoderSettings(vConf, options);
    }
    /// <summary>
    /// Runs only when sound is requested. It attaches an audio source if the profile has none and
    /// then a compatible audio encoder if the profile has none; each failure is logged and ends
    /// audio setup without failing the connection.
    /// </summary>
    void ConfigureAudio()
    {
        //аудио
        if (!ConParams.IsSoundOn)
        {
            //если не заказывают звук проверять нечего
            return;
        }
        AudioEncoderConfiguration[] aeConfs;
        AudioEncoderConfiguration aeConfSuitable;

        if (string.IsNullOrEmpty(_profile.AudioSourceConfiguration?.SourceToken))
        {
            AudioSourceConfiguration[] asConfs;
            if (!TryGetAudioSourceConfigurations(out asConfs))
            {
                Logger.Warn("Не удалось получить конфигурации аудио-источников");
                return;
            }

            AudioSourceConfiguration asConf;
            if (ConParams.IsMultiChannelServer)
            {
                int channelIndex = ConParams.ChannelNum - 1;
                // Sources are grouped by source token in sorted order and the channel number picks
                // the group. With tokens A, A, B, channel 2 gets the first B configuration; a
                // channel beyond the number of groups skips audio.
                var groupedAsConfigurations = asConfs.OrderBy(x => x.SourceToken).GroupBy(x => x.SourceToken).ToList();
                if (channelIndex >= groupedAsConfigurations.Count)
                {
                    Logger.Warn("Нельзя подобрать аудио-конфигурацию под заданный канал");
                    return;
                }
                asConf = groupedAsConfigurations[channelIndex].First();
            }
            else
            {
                asConf = asConfs.First();
            }
            if (!AddAudioSource(asConf))
            {
                Logger.Warn("Не удалось прикрепить аудио-конфигурацию");
                return;
            }
        }

        if (_profile.AudioEncoderConfiguration != null)
        {
            return;
        }
        aeConfs = GetCompatibleAudioEncoders(_profile.token);

        if (aeConfs == null || aeConfs.Length == 0)
        {
            Logger.Warn(string.Format("Не удалось выбрать аудио-энкодер, совместимый с профилем {0}", _profile.token));
            return;
        }
        // The first compatible encoder reported by the camera is taken, with no further matching.
        aeConfSuitable = aeConfs.First();


        if (!AddAudioEncoder(_profile.token, aeConfSuitable.token))
        {
            Logger.Warn("Не удалось прикрепить аудио-энкодер");
        }
    }
    /// <summary>
    /// The order matters: ChooseProfile sets _profile, which the encoder and audio steps then
    /// modify on the camera.
    /// </summary>
    void ConfigureMedia()
    {
        _profile = ChooseProfile();
        ConfigureVideoEncoder();
        ConfigureAudio();
    }

    /// <summary>
    /// When the camera's profile setting is not used, a profile named exactly as configured wins
    /// and is recorded in the cache without any format checks; otherwise, or when no such name
    /// exists, the automatic selection runs.
    /// </summary>
    Profile ChooseProfile()
    {
        var allProfiles = GetProfiles();
        if (!MySubStreamParameters.IsUsingCamProfileSetting)
        {
            var fixedProfile = allProfiles.Find(HasConfiguredProfileName);
            if (fixedProfile != null)
            {
                var strPickedProfileTokens = GetPickedProfileTokens();
                strPickedProfileTokens[MySubStreamParameters.StreamType] = fixedProfile.token;
                return fixedProfile;
            }
        }
        var output = SelectSuitableProfile(allProfiles);
        return output;
    }
    /// <summary>
    /// Asks the camera for a unicast RTP stream URI of the chosen profile over the mapped transport
    /// and splits it into the stored path and port. Throws when the request fails or no URI comes
    /// back.
    /// </summary>
    void RequestStreamUri(ConnectionType connectionType)
    {
        TransportProtocol protocol;
        if (!TransportProtocols.TryGetValue(connectionType, out protocol))
        {
            protocol = TransportProtocol.RTSP;
        }

        var streamSetup = new StreamSetup
        {
            Stream = StreamType.RTPUnicast,
            Transport = new Transport { Protocol = protocol }
        };

        MediaUri mUri = null;

        var isOk = Invoker.TryExecute(factory =>
        {
            using (var client = factory.CreateMediaClient())
            {
                mUri = client.GetStreamUri(streamSetup, _profile.token);
            }
        });

        if (!isOk || mUri == null)
        {
            throw new OnvifException(string.Format("Не удалось получить медиа-путь для заданного профиля: {0}", _profile.token));
        }

        var mediaPath = mUri.Uri.Substring("rtsp://".Length);
        RtspMediaPath = NetworkAddressHelper.GetAddressPart(mediaPath, AddressPart.HostName, mediaPath);
        var onvifStreamPortStr = NetworkAddressHelper.GetAddressPart(mediaPath, AddressPart.IpPort, "");
        // A missing or non-numeric port part falls back to 554.
        RtspPort = int.TryParse(onvifStreamPortStr, out var onvifStreamPort) ? onvifStreamPort : 554;
        Logger.Info("mediaPath=" + mediaPath + " onvifStreamInfo.rtspMediaPath=" + RtspMediaPath);
    }
    /// <summary>
    /// Returns true only with a non-empty list; an empty list is rejected by throwing from within
    /// the delegate rather than being handed back to the caller.
    /// </summary>
    bool TryGetVideoSourceConfigurations(out VideoSourceConfiguration[] configurations)
    {
        VideoSourceConfiguration[] sourceConfigurations = null;
        if (Invoker.TryExecute(
                factory =>
                {
                    using (var client = factory.CreateMediaClient())
                    {
                        sourceConfigurations = client.GetVideoSourceConfigurations();
                        if (sourceConfigurations == null || sourceConfigurations.Length == 0)
                        {
                            throw new OnvifException("Получен пустой список видео источников");
                        }
                    }
                }))
        {
            configurations = sourceConfigurations;
            return true;
        }
        configurations = null;
        return false;
    }
    /// <summary>
    /// Returns null when the request fails; an empty list is rejected by throwing inside the
    /// delegate, so callers only need to check for null.
    /// </summary>
    VideoEncoderConfiguration[] GetVideoEncoderConfigurations()
    {
        VideoEncoderConfiguration[] output = null;
        var isOk = Invoker.TryExecute(
            factory =>
            {
                using (var client = factory.CreateMediaClient())
                {
                    output = client.GetVideoEncoderConfigurations();
                    if (output == null || output.Length == 0)
                    {
                        throw new OnvifException("Получен пустой список конфигураций видеоэнкодеров");
                    }
                }
            });
        if (!isOk)
        {
            return null;
        }
        return output;
    }

    /// <summary>
    /// Returns whether the camera accepted adding the encoder to the profile; the caller updates
    /// the local profile only on true.
    /// </summary>
    bool AddVideoEncoder(Profile profile, VideoEncoderConfiguration encoder)
    {
        return Invoker.TryExecute(factory =>
        {
            using (var client = factory.CreateMediaClient())
            {
                client.AddVideoEncoderConfiguration(profile.token, encoder.token);
            }
        });
    }

    /// <summary>
    /// The client call takes the encoder token first and the profile token second, the reverse of
    /// this method's parameters. Null is returned on failure, and callers log and skip that
    /// encoder.
    /// </summary>
    VideoEncoderConfigurationOptions GetEncoderOptions(string profileToken, string encoderToken)
    {
        VideoEncoderConfigurationOptions output = null;
        var isOk = Invoker.TryExecute(
            factory =>
            {
                using (var client = factory.CreateMediaClient())
                {
                    output = client.GetVideoEncoderConfigurationOptions(encoderToken, profileToken);
                }
            });

        if (!isOk)
        {
            return null;
        }
        return output;
    }

    bool SetEncoderConfiguration(VideoEncoderConfiguration config)
    {
        return Invoker.TryExecute(factory =>
        {
            using (var client = factory.CreateMediaClient())
            {
                client.SetVideoEncoderConfiguration(config, false);
            }
        });
    }

    bool TryGetAudioSourceConfigurations(out AudioSourceConfiguration[] configurations)
    {
        AudioSourceConfiguration[] asConfs = null;
        if (
            Invoker.TryExecute(
                factory =>
                {
                    using (var client = factory.CreateMediaClient())
                    {
                        asConfs = client.GetAudioSourceConfigurations();
                        if (asConfs == null || asConfs.Length == 0)
                        {
                            throw new OnvifException("Получен пустой список аудио источников");
                        }
                    }
                }))
        {
            configurations = asConfs;
            return true;
        }
        configurations = null;
        return false;
    }

    /// <summary>
    /// The success flag of the request is ignored; a failed request leaves the result null, which
    /// ConfigureAudio treats like an empty list.
    /// </summary>
    AudioEncoderConfiguration[] GetCompatibleAudioEncoders(string profileToken)
    {
        AudioEncoderConfiguration[] output = null;
        Invoker.TryExecute(
            factory =>
            {
                using (var client = factory.CreateMediaClient())
                {
                    output = client.GetCompatibleAudioEncoderConfigurations(profileToken);
                }
            });
        return output;
    }

    /// <summary>
    /// Always targets _profile, unlike AddAudioEncoder, which takes the profile token as an
    /// argument.
    /// </summary>
    bool AddAudioSource(AudioSourceConfiguration source)
    {
        return Invoker.TryExecute(factory =>
        {
            using (var client = factory.CreateMediaClient())
            {
                client.AddAudioSourceConfiguration(_profile.token, source.token);
            }
        });
    }

    bool AddAudioEncoder(string profileToken, string encoderToken)
    {
        return Invoker.TryExecute(factory =>
        {
            using (var client = factory.CreateMediaClient())
            {
                client.AddAudioEncoderConfiguration(profileToken, encoderToken);
            }
        });
    }
    /// <summary>
    /// A profile without a video encoder never matches, because the null-conditional yields null.
    /// </summary>
    bool MatchesStreamFormat(Profile profile)
    {
        return profile.VideoEncoderConfiguration?.Encoding == VideoFormatConverter.ConvertFormat(MySubStreamParameters.StreamFormat);
    }

    private bool EncoderMatchesFormat(VideoEncoderConfiguration encoder)
    {
        return encoder.Encoding == VideoFormatConverter.ConvertFormat(MySubStreamParameters.StreamFormat);
    }
    private bool EncoderMatchesFormatAndResolution(VideoEncoderConfiguration encoder)
    {
        return encoder.Encoding == VideoFormatConverter.ConvertFormat(MySubStreamParameters.StreamFormat)
                && encoder.Resolution?.Width == MySubStreamParameters.VideoResolution.Width && encoder.Resolution?.Height == MySubStreamParameters.VideoResolution.Height;
    }
    /// <summary>
    /// Assumes the profile has a video encoder; PickVideoEncoder calls it only after checking that.
    /// </summary>
    private bool IsNotProfileEncoder(VideoEncoderConfiguration encoder)
    {
        return encoder.token != _profile.VideoEncoderConfiguration.token;
    }
    /// <summary>
    /// Exact, case-sensitive comparison of the profile name with the configured profile name.
    /// </summary>
    private bool HasConfiguredProfileName(Profile profile)
    {
        return profile.Name == MySubStreamParameters.Profile;
    }

}
