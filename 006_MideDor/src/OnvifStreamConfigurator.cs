/*
 * Configures an ONVIF media profile for one sub-stream of a camera and then reads the RTSP media
 * path and port of that profile. Setup runs in three steps. InitializeDevice comes first.
 * ConfigureProfile then fetches the profiles, picks or creates one, chooses and tunes a video
 * encoder and optionally attaches audio. LoadStreamUri last asks for the stream URI over the
 * chosen transport. Profile and encoder tokens picked for each stream type are kept in static
 * dictionaries keyed by endpoint text and shared by all instances, so each sub-stream of one
 * device leaves out whatever the other stream type has reserved. The activeProfile field set
 * during video configuration is read by every later step, so ConfigureProfile must run before
 * LoadStreamUri.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using MideDor.OnvifMedia;

internal class OnvifStreamConfigurator : OnvifStreamSourceBase {
    /// <summary>
    /// Maps endpoint text to the profile token reserved by each stream type on that endpoint. The
    /// outer dictionary is guarded by locking itself. Each inner dictionary starts with a null
    /// entry for every StreamTypes value, so indexing it by any stream type cannot throw.
    /// </summary>
    private static readonly Dictionary<string, Dictionary<Gardalor.StreamTypes, string>> profileTokensByEndpoint = new Dictionary<string, Dictionary<Gardalor.StreamTypes, string>>();

    /// <summary>
    /// Same layout for video encoder tokens; FindSuitableEncoder and ConfigureVideo read the other
    /// stream type's entry to keep its encoder out of the candidates.
    /// </summary>
    private static readonly Dictionary<string, Dictionary<Gardalor.StreamTypes, string>> encoderTokensByEndpoint = new Dictionary<string, Dictionary<Gardalor.StreamTypes, string>>();

    /// <summary>
    /// Connection types not listed here make LoadStreamUri fall back to the RTSP transport.
    /// </summary>
    private static readonly Dictionary<Basic.Protocols.RtspRtp.Rtsp.ConnectionType, MideDor.OnvifMedia.TransportProtocol> transportProtocols = new Dictionary<Basic.Protocols.RtspRtp.Rtsp.ConnectionType, MideDor.OnvifMedia.TransportProtocol>() { { Basic.Protocols.RtspRtp.Rtsp.ConnectionType.Udp, MideDor.OnvifMedia.TransportProtocol.UDP }, { Basic.Protocols.RtspRtp.Rtsp.ConnectionType.Rtsp, MideDor.OnvifMedia.TransportProtocol.RTSP }, { Basic.Protocols.RtspRtp.Rtsp.ConnectionType.Http, MideDor.OnvifMedia.TransportProtocol.HTTP } };

    /// <summary>
    /// Null until ConfigureVideo assigns it; encoder option queries, the audio attach calls and the
    /// stream URI request all dereference it.
    /// </summary>
    private MideDor.OnvifMedia.Profile activeProfile;

    private string rtspMediaPath;

    private int rtspPort;

    public string RtspMediaPath {
        get {
            return rtspMediaPath;
        }
    }

    public int RtspPort {
        get {
            return rtspPort;
        }
    }

    public OnvifStreamConfigurator(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters[] subParams, bool isAlternativeStream, bool isUsingOnlyExternalPort)
        : base(conParams, subParams, isAlternativeStream, isUsingOnlyExternalPort) {
    }

    /// <summary>
    /// The order is required: ConfigureProfile sets activeProfile, and LoadStreamUri requests the
    /// URI for that profile's token.
    /// </summary>
    public void Setup(Basic.Protocols.RtspRtp.Rtsp.ConnectionType connectionType) {
        InitializeDevice();
        ConfigureProfile();
        LoadStreamUri(connectionType);
    }

    /// <summary>
    /// Clears only this stream type's reservations for this endpoint, so the other sub-stream's
    /// next selection no longer excludes the profile and encoder this one held.
    /// </summary>
    public void ResetTokens() {
        GetProfileTokens()[MySubStreamParameters.StreamType] = null;
        GetEncoderTokens()[MySubStreamParameters.StreamType] = null;
    }

    /// <summary>
    /// The lock covers only lookup and creation of the inner dictionary. SelectProfile takes its
    /// own lock on the returned object around its read-then-write of reservations.
    /// </summary>
    private System.Collections.Generic.Dictionary<Gardalor.StreamTypes, string> GetProfileTokens() {
        Dictionary<Gardalor.StreamTypes, string> tokens;
        lock (profileTokensByEndpoint) {
            if (!profileTokensByEndpoint.TryGetValue(EndpointText, out tokens)) {
                tokens = new Dictionary<Gardalor.StreamTypes, string>();
                // Pre-filling with null means "no reservation" and lets callers use the indexer
                // without a key check.
                foreach (Gardalor.StreamTypes streamType in Enum.GetValues(typeof(Gardalor.StreamTypes))) {
                    tokens.Add(streamType, null);
                }

                profileTokensByEndpoint.Add(EndpointText, tokens);
            }
        }

        return tokens;
    }

    /// <summary>
    /// Same get-or-create as GetProfileTokens, for the encoder reservations; ConfigureVideo locks
    /// the returned dictionary while choosing an encoder.
    /// </summary>
    private System.Collections.Generic.Dictionary<Gardalor.StreamTypes, string> GetEncoderTokens() {
        Dictionary<Gardalor.StreamTypes, string> tokens;
        lock (encoderTokensByEndpoint) {
            if (!encoderTokensByEndpoint.TryGetValue(EndpointText, out tokens)) {
                tokens = new Dictionary<Gardalor.StreamTypes, string>();
                foreach (Gardalor.StreamTypes streamType in Enum.GetValues(typeof(Gardalor.StreamTypes))) {
                    tokens.Add(streamType, null);
                }

                encoderTokensByEndpoint.Add(EndpointText, tokens);
            }
        }

        return tokens;
    }

    /// <summary>
    /// Used when the device offers too few profiles or none fits. The name depends on the stream
    /// type and, on multi-channel servers, has the channel number appended; channel 2 of a non-live
    /// stream gets "mcAltMediaProfile2". After creation a video source and the first encoder with
    /// the requested encoding are attached. Only the creation step throws on failure; attach
    /// failures leave the returned profile partly configured.
    /// </summary>
    private Profile CreateOwnProfile() {
        MideDor.OnvifMedia.Profile profile = null;
        if (!CommandRunner.TryExecute((OnvifClientFactory factory) => {
            using (MideDor.OnvifMedia.MediaClient client = factory.CreateMediaClient()) {
                string profileName = MySubStreamParameters.StreamType == Gardalor.StreamTypes.LiveStream ? "mcMediaProfile" : "mcAltMediaProfile";
                if (ConParams.IsMultiChannelServer) {
                    profileName += ConParams.ChannelNum;
                }

                profile = client.CreateProfile(profileName, profileName);
            }
        }) || profile == null) {
            // Raised both when the create command fails and when it succeeds but yields no profile
            // object.
            throw new MideDor.DevCon.Onvif.Exceptions.OnvifException("Не удалось создать собственный профиль. Готовых профилей на камере нет.");
        }
        // A freshly created profile has no source or encoder yet, so both are attached here before
        // the profile is returned to the selection logic.
        AttachVideoSource(profile);
        var encoders = GetVideoEncoderConfigurations();
        if (encoders != null) {
            var encoder = encoders.FirstOrDefault(HasRequiredEncoding);
            // The local object gets the encoder only after the device accepted the attachment, so
            // it mirrors what the device holds.
            if (encoder != null && AddVideoEncoderToProfile(profile, encoder)) {
                profile.VideoEncoderConfiguration = encoder;
            }
        }

        return profile;
    }

    /// <summary>
    /// Picks the video source for the configured channel and attaches it to the profile. A failed
    /// source query is logged and the profile is left without a source instead of throwing.
    /// </summary>
    private void AttachVideoSource(Profile profile) {
        MideDor.OnvifMedia.VideoSourceConfiguration[] sources;
        if (!TryGetVideoSourceConfigurations(out sources)) {
            ErrorLogger.LogError("Не удалось получить список видеоисточников.");
            return;
        }

        MideDor.OnvifMedia.VideoSourceConfiguration source = null;
        if (ConParams.IsMultiChannelServer) {
            var channelIndex = ConParams.ChannelNum - 1;
            // Channel numbers are 1-based: channel 3 uses index 2, and channel 3 with only two
            // sources throws.
            if (ConParams.ChannelNum > sources.Length) {
                throw new MideDor.DevCon.Onvif.Exceptions.OnvifException("Указан неверный номер канала");
            }

            source = sources[channelIndex];
        }
        else {
            // Indexing the first element is reached only after TryGetVideoSourceConfigurations
            // reported success, and its command throws on an empty list.
            source = sources[0];
        }

        if (!CommandRunner.TryExecute((OnvifClientFactory factory) => {
            using (MideDor.OnvifMedia.MediaClient client = factory.CreateMediaClient()) {
                client.AddVideoSourceConfiguration(profile.token, source.token);
            }
        })) {
            ErrorLogger.LogError("Не удалось прикрепить конфигурацию видеоисточника");
        }
        else {
            // Set only after the device accepted the source, so ConfigureVideo's null check
            // reflects the device's state.
            profile.VideoSourceConfiguration = source;
        }
    }

    /// <summary>
    /// Runs entirely under a lock on this endpoint's profile reservation dictionary, so the two
    /// sub-streams of one device cannot choose at the same moment and pick the same profile. The
    /// result is never null: every branch falls back to creating a profile, which throws on
    /// failure.
    /// </summary>
    private Profile SelectProfile(List<Profile> profiles) {
        MideDor.OnvifMedia.Profile selected = null;
        Dictionary<Gardalor.StreamTypes, string> profileTokens = GetProfileTokens();
        lock (profileTokens) {
            // Two sub-streams need at least two profiles. With fewer, a new profile is created and
            // added to the candidates before any ranking.
            int requiredCount = HasMultipleSubStreams ? 2 : 1;
            if (profiles == null || profiles.Count < requiredCount) {
                selected = CreateOwnProfile();
                profiles.Add(selected);
            }

            // This stream's own reservation is cleared first, so its previous choice competes
            // again like any other profile.
            profileTokens[MySubStreamParameters.StreamType] = null;
            string otherToken = profileTokens[OtherSubStreamParameters.StreamType];
            // The profile reserved by the other stream type is removed from the candidates; if
            // nothing is reserved, all profiles stay.
            IEnumerable<Profile> available = (string.IsNullOrEmpty(otherToken)) ? profiles : profiles.Where(profile => profile.token != otherToken);

            var candidates = available;
            if (ConParams.IsMultiChannelServer) {
                candidates = SelectChannelProfiles(candidates);
            }

            // Only profiles whose encoder has the requested encoding are ranked. Profiles without
            // an encoder fail this test, so the rating functions below always find a
            // VideoEncoderConfiguration.
            var matching = candidates.Where(ProfileHasRequiredEncoding);
            if (matching.Any()) {
                if (MySubStreamParameters.OnvifSubParameters == null) {
                    // Without exact ONVIF sub-parameters the largest picture wins for the live
                    // stream: 1920×1080 (2,073,600 pixels) beats 1280×720 (921,600).
                    var largest = matching.Select(RateByArea).OrderByDescending(x => x.Rating).First().Profile;
                    if (MySubStreamParameters.StreamType == Gardalor.StreamTypes.LiveStream) {
                        selected = largest;
                    }
                    else {
                        // Other stream types take the profile closest to 640×480. If the other
                        // stream has no reservation yet, the largest profile is skipped so it
                        // stays free for it. With 1920×1080, 704×576 and 320×240, the largest is
                        // skipped and 704×576 (distance 13,312) beats 320×240 (distance 160,000).
                        string preferredToken = null;
                        if (string.IsNullOrEmpty(otherToken)) {
                            preferredToken = largest.token;
                        }

                        // If the largest was the only matching profile, nothing is left, nearest
                        // is null, and the fallbacks below decide.
                        var nearest = matching.Where(profile => profile.token != preferredToken).Select(RateByVgaDistance).OrderBy(z => z.Rating).FirstOrDefault();
                        if (nearest != null) {
                            selected = nearest.Profile;
                        }
                    }
                }
                else {
                    // With exact sub-parameters, a matching profile is taken only if it already
                    // carries the configured encoder token; otherwise the fallbacks below decide.
                    selected = matching.FirstOrDefault(HasExactEncoder);
                }
            }

            if (selected == null) {
                // Fallback order: any profile with the right encoding, then any remaining
                // candidate whatever its encoding, then a newly created profile.
                selected = matching.FirstOrDefault() ?? candidates.FirstOrDefault();
            }

            if (selected == null) {
                selected = CreateOwnProfile();
            }

            // The reservation is written before the lock is released, so the other sub-stream's
            // selection already sees it.
            profileTokens[MySubStreamParameters.StreamType] = selected.token;
            return selected;
        }
    }

    /// <summary>
    /// Pixel count used to rank profiles for the live stream.
    /// </summary>
    private int GetArea(MideDor.OnvifMedia.VideoResolution resolution) {
        return resolution.Width * resolution.Height;
    }

    /// <summary>
    /// Squared distance from 640×480. No square root is taken because only the order matters;
    /// 800×600 gives 160² + 120² = 40,000.
    /// </summary>
    private int GetDistanceToVga(MideDor.OnvifMedia.VideoResolution resolution) {
        return (resolution.Width - 640) * (resolution.Width - 640) + (resolution.Height - 480) * (resolution.Height - 480);
    }

    /// <summary>
    /// Aims for a GOV length of 1.5 times the frame rate, using integer division. It falls back to
    /// the frame rate itself and then to the range maximum. With range 1..50: 25 fps gives 37, 40
    /// fps gives 40 (60 is too large), and 60 fps gives 50. With range 5..100, 2 fps gives 5
    /// because 3 is below the minimum.
    /// </summary>
    private static int RecalcGov(int desiredFps, Gardalor.Util.IntRange govRange) {
        int gov = desiredFps * 3 / 2;
        if (gov < govRange.Min) {
            return govRange.Min;
        }

        if (gov < govRange.Max) {
            return gov;
        }

        gov = desiredFps;
        if (gov < govRange.Max) {
            return gov;
        }

        return govRange.Max;
    }

    /// <summary>
    /// Returns false whenever the camera's own resolution setting is kept. Otherwise it returns
    /// true if the encoder reports no resolution or if width or height differ from the requested
    /// VideoResolution.
    /// </summary>
    private bool NeedsResolutionChange(MideDor.OnvifMedia.VideoEncoderConfiguration encoder) {
        if (MySubStreamParameters.IsUsingCamResolutionSetting) {
            return false;
        }

        return encoder.Resolution == null || encoder.Resolution.Width != MySubStreamParameters.VideoResolution.Width || encoder.Resolution.Height != MySubStreamParameters.VideoResolution.Height;
    }

    /// <summary>
    /// Edits the encoder object in place. It handles resolution, frame-rate limit, quality,
    /// encoding and GOV length, and records in changed whether anything was altered. Only a changed
    /// configuration is written to the device, and a failed write is only logged.
    /// </summary>
    private void ApplyEncoderSettings(MideDor.OnvifMedia.VideoEncoderConfiguration encoder, MideDor.OnvifMedia.VideoEncoderConfigurationOptions options) {
        bool changed = false;
        Gardalor.RealTimeFrameProviding.OnvifSubParameters exactParameters = MySubStreamParameters.OnvifSubParameters;
        if (!MySubStreamParameters.IsUsingCamResolutionSetting) {
            if (exactParameters != null) {
                // Exact ONVIF sub-parameters take precedence over the generic VideoResolution when
                // both are present.
                if (encoder.Resolution == null || encoder.Resolution.Width != exactParameters.Resolution.Wdith || encoder.Resolution.Height != exactParameters.Resolution.Height) {
                    changed = true;
                    encoder.Resolution = new MideDor.OnvifMedia.VideoResolution {
                        Width = exactParameters.Resolution.Wdith,
                        Height = exactParameters.Resolution.Height
                    };
                }
            }
            else {
                if (NeedsResolutionChange(encoder)) {
                    changed = true;
                    MideDor.OnvifMedia.VideoResolution resolution = new MideDor.OnvifMedia.VideoResolution {
                        Width = MySubStreamParameters.VideoResolution.Width,
                        Height = MySubStreamParameters.VideoResolution.Height
                    };
                    encoder.Resolution = encoder.Resolution = resolution;
                }
            }
        }

        if (!MySubStreamParameters.IsUsingCamFrameRateSetting) {
            // A missing RateControl is replaced by a new one, but it is assigned back to the
            // encoder only when the limit actually changes.
            MideDor.OnvifMedia.VideoRateControl rateControl = encoder.RateControl ?? new MideDor.OnvifMedia.VideoRateControl();
            int frameRate = MySubStreamParameters.LiveFrameRate;
            if (rateControl.FrameRateLimit != frameRate) {
                changed = true;
                // The requested rate is clamped into the exact frame-rate range when one exists; a
                // request of 30 with range 1..25 is written as 25.
                if (exactParameters != null && exactParameters.FrameRateRange != null) {
                    if (frameRate > exactParameters.FrameRateRange.Max) {
                        frameRate = exactParameters.FrameRateRange.Max;
                    }
                    else if (frameRate < exactParameters.FrameRateRange.Min) {
                        frameRate = exactParameters.FrameRateRange.Min;
                    }
                }

                rateControl.FrameRateLimit = frameRate;
                encoder.RateControl = rateControl;
            }
        }

        if (!MySubStreamParameters.IsUsingCamCompressionSetting) {
            if (options == null) {
                // Options are fetched here only when the caller passed none. FindSuitableEncoder
                // may already have fetched them for this encoder.
                options = GetVideoEncoderOptions(activeProfile.token, encoder.token);
                if (options == null) {
                    ErrorLogger.LogError(string.Format("Не удалось получить опции видео энкодера: {0}", encoder.token));
                }
            }

            if (options != null) {
                Gardalor.RealTimeFrameProviding.CompressionRangeValues compressionRange = MySubStreamParameters.CompressionRange;
                // The compression level is inverted into a quality: with a compression range whose
                // maximum is 10, level 3 gives 7. That value is then rescaled from the compression
                // range onto the device's quality range, which is taken as 0..100 when the device
                // reports none.
                var targetQuality = compressionRange.MaxValue - MySubStreamParameters.CompressionLevel;
                var qualityRange = options.QualityRange ?? new MideDor.OnvifMedia.IntRange {
                    Max = 100,
                    Min = 0
                };
                float quality = (float)PtzAxisRange.Rescale(targetQuality, compressionRange.MinValue, compressionRange.MaxValue, qualityRange.Min, qualityRange.Max);
                // Differences of 1 or less count as unchanged, so small float mismatches do not
                // cause a write.
                if (Math.Abs(encoder.Quality - quality) > 1f) {
                    changed = true;
                    encoder.Quality = quality;
                }
            }
        }

        // The encoding is always set from the requested format, but this alone does not mark the
        // configuration changed; it reaches the device only together with another change.
        encoder.Encoding = VideoFormatConverter.ConvertFormat(MySubStreamParameters.StreamFormat);
        // GOV length is handled only with exact sub-parameters, and only when there is a single
        // sub-stream or this is the archive stream. A GOV range maximum of 0 is treated as no
        // range.
        if (exactParameters != null && (!HasMultipleSubStreams || MySubStreamParameters.StreamType == Gardalor.StreamTypes.ArchiveStream)) {
            if (!MySubStreamParameters.IsUsingCamFrameRateSetting && exactParameters.GovRange != null && exactParameters.GovRange.Max != 0) {
                // Set unconditionally on this path, so reaching it always causes a write, even if
                // the GOV length ends up the same.
                changed = true;
                int frameRate = MySubStreamParameters.LiveFrameRate;
                if (exactParameters.FrameRateRange != null) {
                    if (frameRate > exactParameters.FrameRateRange.Max) {
                        frameRate = exactParameters.FrameRateRange.Max;
                    }
                    else if (frameRate < exactParameters.FrameRateRange.Min) {
                        frameRate = exactParameters.FrameRateRange.Min;
                    }
                }

                // Only H264 and MPEG4 carry a GOV length; any other encoding skips this step. A
                // missing nested configuration is created before it is filled in.
                if (encoder.Encoding == MideDor.OnvifMedia.VideoEncoding.H264) {
                    if (encoder.H264 == null) {
                        encoder.H264 = new MideDor.OnvifMedia.H264Configuration();
                    }

                    encoder.H264.GovLength = RecalcGov(frameRate, exactParameters.GovRange);
                }
                else if (encoder.Encoding == MideDor.OnvifMedia.VideoEncoding.MPEG4) {
                    if (encoder.MPEG4 == null) {
                        encoder.MPEG4 = new MideDor.OnvifMedia.Mpeg4Configuration();
                    }

                    encoder.MPEG4.GovLength = RecalcGov(frameRate, exactParameters.GovRange);
                }
            }
        }

        if (changed && !SetVideoEncoderConfiguration(encoder)) {
            ErrorLogger.LogError("Не удалось применить настройки энкодера");
        }
    }

    /// <summary>
    /// Finds an encoder for the active profile in two passes. The first pass filters the
    /// configuration list without device calls; options stay null. The second pass probes each
    /// candidate by attaching it to the profile and reading its options, and accepts the first
    /// whose options support the requested format and, when required, the requested resolution.
    /// Returns null when nothing fits.
    /// </summary>
    private MideDor.OnvifMedia.VideoEncoderConfiguration FindSuitableEncoder(out MideDor.OnvifMedia.VideoEncoderConfigurationOptions options) {
        options = null;
        MideDor.OnvifMedia.VideoEncoderConfiguration found = null;
        var encoders = GetVideoEncoderConfigurations();
        if (encoders != null) {
            Dictionary<Gardalor.StreamTypes, string> encoderTokens = GetEncoderTokens();
            string excludedToken = encoderTokens[OtherSubStreamParameters.StreamType];
            // The encoder reserved by the other stream type is left out; with no reservation all
            // encoders remain.
            IEnumerable<MideDor.OnvifMedia.VideoEncoderConfiguration> candidates = (string.IsNullOrEmpty(excludedToken)) ? encoders : encoders.Where(encoder => encoder.token != excludedToken);
            if (ConParams.IsMultiChannelServer && activeProfile.VideoEncoderConfiguration != null) {
                // Takes the first run of digits in the current encoder's token, for example "2"
                // from "VideoEncoder_2". Candidates whose tokens contain it are sorted ahead.
                string channelDigits = System.Text.RegularExpressions.Regex.Match(activeProfile.VideoEncoderConfiguration.token, @"\d+").ToString();
                if (!string.IsNullOrEmpty(channelDigits)) {
                    // Ordering by a bool puts false first. OrderBy is stable, so candidates keep
                    // their original order within each group.
                    candidates = candidates.OrderBy(encoder => !encoder.token.Contains(channelDigits));
                }
            }

            if (!MySubStreamParameters.IsUsingCamResolutionSetting) {
                // Unless the camera's resolution is kept, the first pass needs both the right
                // encoding and the exact requested resolution.
                found = candidates.FirstOrDefault(MatchesFormatAndResolution);
            }
            else {
                found = candidates.FirstOrDefault(MatchesFormat);
            }

            if (found == null) {
                // The profile's current encoder is sorted to the front. The first loop iteration
                // skips the attach call because it is taken to be attached already; the flag drops
                // after that first item.
                bool currentFirst = false;
                if (activeProfile.VideoEncoderConfiguration != null) {
                    currentFirst = true;
                    candidates = candidates.OrderBy(IsNotCurrentEncoder);
                }

                foreach (var candidate in candidates) {
                    if (currentFirst) {
                        currentFirst = false;
                    }
                    else {
                        // Candidates the device refuses to attach are skipped. Accepted
                        // attachments change the device profile even if the candidate is rejected
                        // afterwards.
                        if (!AddVideoEncoderToProfile(activeProfile, candidate)) {
                            continue;
                        }
                    }

                    // Options are queried for the profile and candidate pair, after the candidate
                    // has been attached.
                    options = GetVideoEncoderOptions(activeProfile.token, candidate.token);
                    if (options == null) {
                        ErrorLogger.LogError(string.Format("Не удалось получить опции видео энкодера: {0}", candidate.token));
                    }
                    else {
                        MideDor.OnvifMedia.VideoResolution[] resolutions = null;
                        // The candidate's Encoding is switched on the local object to the
                        // requested one, and that encoding's resolution list is used for the check
                        // below.
                        if (options.H264 != null && MySubStreamParameters.StreamFormat == Gardalor.Config.VideoStreamFormats.H264) {
                            candidate.Encoding = MideDor.OnvifMedia.VideoEncoding.H264;
                            resolutions = options.H264.ResolutionsAvailable;
                        }
                        else if (options.JPEG != null && MySubStreamParameters.StreamFormat == Gardalor.Config.VideoStreamFormats.Jpeg) {
                            candidate.Encoding = MideDor.OnvifMedia.VideoEncoding.JPEG;
                            resolutions = options.JPEG.ResolutionsAvailable;
                        }
                        else if (options.MPEG4 != null && MySubStreamParameters.StreamFormat == Gardalor.Config.VideoStreamFormats.Mpeg) {
                            candidate.Encoding = MideDor.OnvifMedia.VideoEncoding.MPEG4;
                            resolutions = options.MPEG4.ResolutionsAvailable;
                        }
                        else {
                            // A candidate whose options have no block for the requested format is
                            // skipped.
                            continue;
                        }

                        if (!MySubStreamParameters.IsUsingCamResolutionSetting) {
                            // When the requested resolution is to be applied, it must appear among
                            // the resolutions the encoder offers.
                            if (resolutions == null || !resolutions.Any(MatchesResolution)) {
                                continue;
                            }

                            found = candidate;
                            break;
                        }

                        // When the camera's resolution is kept, the first encoder that supports
                        // the format is accepted.
                        found = candidate;
                        break;
                    }
                }
            }
        }

        return found;
    }

    /// <summary>
    /// Chooses the profile, makes sure it has a video source, decides on an encoder, applies the
    /// settings and finally attaches the encoder. Throws when no usable encoder can be found.
    /// </summary>
    private void ConfigureVideo(List<Profile> profiles) {
        activeProfile = SelectProfile(profiles);
        if (activeProfile.VideoSourceConfiguration == null) {
            AttachVideoSource(activeProfile);
        }

        MideDor.OnvifMedia.VideoEncoderConfiguration encoder;
        MideDor.OnvifMedia.VideoEncoderConfigurationOptions options = null;
        var exactParameters = MySubStreamParameters.OnvifSubParameters;
        // With an explicit encoder token in the exact parameters, that encoder is used directly.
        // This path records no reservation in the encoder token dictionary.
        if (exactParameters != null && !string.IsNullOrEmpty(exactParameters.VideoEncoderToken)) {
            if (activeProfile.VideoEncoderConfiguration == null || activeProfile.VideoEncoderConfiguration.token != exactParameters.VideoEncoderToken) {
                IEnumerable<MideDor.OnvifMedia.VideoEncoderConfiguration> encoders = GetVideoEncoderConfigurations();
                if (encoders == null) {
                    throw new MideDor.DevCon.Onvif.Exceptions.OnvifException("Не удалось получить список видеоэнкодеров");
                }

                encoder = encoders.FirstOrDefault(configuration => configuration.token == exactParameters.VideoEncoderToken);
                if (encoder == null) {
                    throw new MideDor.DevCon.Onvif.Exceptions.OnvifException(string.Format("Не удалось найти конфигурацию видео энкодера по заданному токену: {0}", exactParameters.VideoEncoderToken));
                }
            }
            else {
                encoder = activeProfile.VideoEncoderConfiguration;
            }
        }
        else {
            // The lock is held for the whole choice, device calls included, so the other
            // sub-stream of the same endpoint waits until this reservation is written.
            var encoderTokens = GetEncoderTokens();
            lock (encoderTokens) {
                encoderTokens[MySubStreamParameters.StreamType] = null;
                // The current encoder is kept only if three things hold: it already has the
                // requested encoding, it is not reserved by the other stream type, and, per the
                // next check, it needs no resolution change.
                if (activeProfile.VideoEncoderConfiguration != null && activeProfile.VideoEncoderConfiguration.Encoding == VideoFormatConverter.ConvertFormat(MySubStreamParameters.StreamFormat) && encoderTokens[OtherSubStreamParameters.StreamType] != activeProfile.VideoEncoderConfiguration.token) {
                    if (!NeedsResolutionChange(activeProfile.VideoEncoderConfiguration)) {
                        encoder = activeProfile.VideoEncoderConfiguration;
                    }
                    else {
                        // If no better encoder exists, the current one is re-attached. Probing in
                        // FindSuitableEncoder may have attached other candidates to the profile in
                        // the meantime.
                        encoder = FindSuitableEncoder(out options);
                        if (encoder == null) {
                            encoder = activeProfile.VideoEncoderConfiguration;
                            // Cleared because any options left over belong to a probed candidate,
                            // not to this encoder.
                            options = null;
                            if (!AddVideoEncoderToProfile(activeProfile, encoder)) {
                                ErrorLogger.LogError("Не удалось прикрепить энкодер к конфигурации");
                            }
                        }
                    }
                }
                else {
                    encoder = FindSuitableEncoder(out options);
                }

                // Throwing inside the lock statement still releases the lock. This stream's
                // reservation stays null because it was cleared above.
                if (encoder == null) {
                    throw new MideDor.DevCon.Onvif.Exceptions.OnvifException(string.Format("Невозможно подобрать подходящий энкодер при заданном формате {0}", MySubStreamParameters.StreamFormat));
                }

                // Records the reservation while still holding the lock, so the other stream type
                // excludes this encoder.
                encoderTokens[MySubStreamParameters.StreamType] = encoder.token;
            }
        }

        ApplyEncoderSettings(encoder, options);
        // The final attach is skipped when the local profile object already names this encoder
        // token.
        if (activeProfile.VideoEncoderConfiguration == null || activeProfile.VideoEncoderConfiguration.token != encoder.token) {
            if (!AddVideoEncoderToProfile(activeProfile, encoder)) {
                ErrorLogger.LogError("Не удалось прикрепить энкодер к конфигурации");
            }
        }
    }

    /// <summary>
    /// Does nothing unless sound is enabled. It attaches an audio source when the profile lacks one
    /// and then attaches the chosen audio encoder. Every failure is logged and ends audio setup
    /// without throwing.
    /// </summary>
    private void ConfigureAudio() {
        if (ConParams.IsSoundOn) {
            if (activeProfile.AudioSourceConfiguration == null || string.IsNullOrEmpty(activeProfile.AudioSourceConfiguration.SourceToken)) {
                MideDor.OnvifMedia.AudioSourceConfiguration[] audioSources;
                if (!TryGetAudioSourceConfigurations(out audioSources)) {
                    ErrorLogger.LogError("Не удалось получить конфигурации аудио-источников");
                    return;
                }

                MideDor.OnvifMedia.AudioSourceConfiguration audioSource = null;
                if (ConParams.IsMultiChannelServer) {
                    int channelIndex = ConParams.ChannelNum - 1;
                    // Configurations are grouped by distinct source token in string order, and
                    // channel N takes the first configuration of group N-1. With tokens A1, A1 and
                    // A2, channel 2 gets the A2 entry. String order puts "A10" before "A2".
                    var groups = audioSources.OrderBy(x => x.SourceToken).GroupBy(x => x.SourceToken);
                    if (channelIndex >= groups.Count()) {
                        ErrorLogger.LogError("Нельзя подобрать аудио-конфигурацию под заданный канал");
                        return;
                    }

                    audioSource = groups.ElementAt(channelIndex).First();
                }
                else {
                    // Taking the first element is reached only after
                    // TryGetAudioSourceConfigurations succeeded, and its command throws on an
                    // empty list.
                    audioSource = audioSources.First();
                }

                if (!AddAudioSourceToProfile(audioSource)) {
                    ErrorLogger.LogError("Не удалось прикрепить аудио-конфигурацию");
                    return;
                }
            }

            IEnumerable<MideDor.OnvifMedia.AudioEncoderConfiguration> audioEncoders = GetAudioEncoderConfigurations();
            if (audioEncoders == null) {
                ErrorLogger.LogError("Не удалось получить список аудио-энкодеров");
                return;
            }

            if (ConParams.IsMultiChannelServer) {
                var channelIndex = ConParams.ChannelNum - 1;
                // Same per-channel selection for encoders, grouped by their own token; with
                // distinct tokens each group holds a single encoder, so channel N gets the Nth
                // encoder in token order.
                var groups = audioEncoders.OrderBy(x => x.token).GroupBy(x => x.token);
                if (channelIndex >= groups.Count()) {
                    ErrorLogger.LogError("Нельзя подобрать аудио-энкодер под заданный канал");
                    return;
                }

                audioEncoders = groups.ElementAt(channelIndex);
            }

            // The encoder with the highest sample rate is chosen, and among those the one with the
            // highest bitrate. The bitrate is compared only among those encoders.
            MideDor.OnvifMedia.AudioEncoderConfiguration audioEncoder = audioEncoders.Where((configuration) => configuration.SampleRate == audioEncoders.Max((other) => other.SampleRate)).OrderByDescending((configuration) => configuration.Bitrate).First();
            // Attached only when the profile does not already carry the chosen encoder token.
            if (activeProfile.AudioEncoderConfiguration == null || activeProfile.AudioEncoderConfiguration.token != audioEncoder.token) {
                if (!AddAudioEncoderToProfile(audioEncoder)) {
                    ErrorLogger.LogError("Не удалось прикрепить аудио-энкодер");
                }
            }
        }
    }

    /// <summary>
    /// A failed profile query is only logged. The list stays empty but non-null, and SelectProfile
    /// then creates a profile of its own. Video is configured before audio because the audio attach
    /// calls need activeProfile.
    /// </summary>
    protected void ConfigureProfile() {
        List<MideDor.OnvifMedia.Profile> profiles = new List<Profile>();
        if (!CommandRunner.TryExecute((OnvifClientFactory factory) => {
            using (MideDor.OnvifMedia.MediaClient client = factory.CreateMediaClient()) {
                MideDor.OnvifMedia.Profile[] received = client.GetProfiles();
                if (received != null) {
                    profiles.AddRange(received);
                }
            }
        })) {
            ErrorLogger.LogError("Не удалось получить профили устройства");
        }

        ConfigureVideo(profiles);
        ConfigureAudio();
    }

    /// <summary>
    /// Maps the connection type to a transport, with RTSP as the default, and always requests RTP
    /// unicast. The returned URI is then split into the media path and the port.
    /// </summary>
    protected void LoadStreamUri(Basic.Protocols.RtspRtp.Rtsp.ConnectionType connectionType) {
        MideDor.OnvifMedia.TransportProtocol protocol;
        if (!transportProtocols.TryGetValue(connectionType, out protocol)) {
            protocol = MideDor.OnvifMedia.TransportProtocol.RTSP;
        }

        var streamSetup = new MideDor.OnvifMedia.StreamSetup { Stream = MideDor.OnvifMedia.StreamType.RTPUnicast, Transport = new MideDor.OnvifMedia.Transport { Protocol = protocol } };
        MideDor.OnvifMedia.MediaUri streamUri = null;
        if (!CommandRunner.TryExecute((OnvifClientFactory factory) => {
            using (MideDor.OnvifMedia.MediaClient client = factory.CreateMediaClient()) {
                streamUri = client.GetStreamUri(streamSetup, activeProfile.token);
            }
        }) || streamUri == null) {
            throw new MideDor.DevCon.Onvif.Exceptions.OnvifException(string.Format("Не удалось получить медиа-путь для заданного профиля: {0}", activeProfile.token));
        }

        // The scheme prefix is removed by length, and the rest (host, optional port and path) goes
        // to NetworkAddressHelper; the whole remainder is the fallback path.
        string mediaPath = streamUri.Uri.Substring("rtsp://".Length);
        rtspMediaPath = NetworkAddressHelper.GetAddressPart(mediaPath, Basic.Utils.Network.AddressPart.Path, mediaPath);
        // Falls back to 554, the standard RTSP port, when the URI has no port or the port does not
        // parse as an integer.
        rtspPort = int.TryParse(NetworkAddressHelper.GetAddressPart(mediaPath, Basic.Utils.Network.AddressPart.Port, ""), out rtspPort) ? rtspPort : 554;
        ErrorLogger.LogDebug("mediaPath=" + mediaPath + " onvifStreamInfo.rtspMediaPath=" + rtspMediaPath);
    }

    /// <summary>
    /// The command throws on a null or empty list. A true result therefore comes with an array that
    /// callers index without checking its length.
    /// </summary>
    protected bool TryGetVideoSourceConfigurations(out MideDor.OnvifMedia.VideoSourceConfiguration[] configurations) {
        MideDor.OnvifMedia.VideoSourceConfiguration[] result = null;
        if (CommandRunner.TryExecute((OnvifClientFactory factory) => {
            using (MideDor.OnvifMedia.MediaClient client = factory.CreateMediaClient()) {
                result = client.GetVideoSourceConfigurations();
                if (result == null || result.Length == 0) {
                    throw new MideDor.DevCon.Onvif.Exceptions.OnvifException("Получен пустой список видео источников");
                }
            }
        })) {
            configurations = result;
            return true;
        }

        configurations = null;
        return false;
    }

    /// <summary>
    /// Reports failure, and an empty list, by returning null instead of through a bool.
    /// </summary>
    protected MideDor.OnvifMedia.VideoEncoderConfiguration[] GetVideoEncoderConfigurations() {
        MideDor.OnvifMedia.VideoEncoderConfiguration[] result = null;
        if (CommandRunner.TryExecute((OnvifClientFactory factory) => {
            using (MideDor.OnvifMedia.MediaClient client = factory.CreateMediaClient()) {
                result = client.GetVideoEncoderConfigurations();
                if (result == null || result.Length == 0) {
                    throw new MideDor.DevCon.Onvif.Exceptions.OnvifException("Получен пустой список конфигураций видеоэнкодеров");
                }
            }
        })) {
            return result;
        }

        return null;
    }

    protected bool AddVideoEncoderToProfile(MideDor.OnvifMedia.Profile profile, MideDor.OnvifMedia.VideoEncoderConfiguration encoder) {
        return CommandRunner.TryExecute((OnvifClientFactory factory) => {
            using (MideDor.OnvifMedia.MediaClient client = factory.CreateMediaClient()) {
                client.AddVideoEncoderConfiguration(profile.token, encoder.token);
            }
        });
    }

    /// <summary>
    /// Note the argument order: the client call takes the encoder token first and the profile token
    /// second.
    /// </summary>
    protected MideDor.OnvifMedia.VideoEncoderConfigurationOptions GetVideoEncoderOptions(string profileToken, string encoderToken) {
        MideDor.OnvifMedia.VideoEncoderConfigurationOptions result = null;
        if (CommandRunner.TryExecute((OnvifClientFactory factory) => {
            using (MideDor.OnvifMedia.MediaClient client = factory.CreateMediaClient()) {
                result = client.GetVideoEncoderConfigurationOptions(encoderToken, profileToken);
            }
        })) {
            return result;
        }

        return null;
    }

    /// <summary>
    /// Writes the whole encoder object to the device; returns false when the command fails.
    /// </summary>
    protected bool SetVideoEncoderConfiguration(MideDor.OnvifMedia.VideoEncoderConfiguration encoder) {
        return CommandRunner.TryExecute((OnvifClientFactory factory) => {
            using (MideDor.OnvifMedia.MediaClient client = factory.CreateMediaClient()) {
                client.SetVideoEncoderConfiguration(encoder, false);
            }
        });
    }

    /// <summary>
    /// Same contract as the video source query: the command throws on an empty list, and a true
    /// result carries at least one configuration.
    /// </summary>
    protected bool TryGetAudioSourceConfigurations(out MideDor.OnvifMedia.AudioSourceConfiguration[] configurations) {
        MideDor.OnvifMedia.AudioSourceConfiguration[] result = null;
        if (CommandRunner.TryExecute((OnvifClientFactory factory) => {
            using (MideDor.OnvifMedia.MediaClient client = factory.CreateMediaClient()) {
                result = client.GetAudioSourceConfigurations();
                if (result == null || result.Length == 0) {
                    throw new MideDor.DevCon.Onvif.Exceptions.OnvifException("Получен пустой список аудио источников");
                }
            }
        })) {
            configurations = result;
            return true;
        }

        configurations = null;
        return false;
    }

    /// <summary>
    /// Returns null when the command fails; ConfigureAudio logs that case and stops audio setup.
    /// </summary>
    protected MideDor.OnvifMedia.AudioEncoderConfiguration[] GetAudioEncoderConfigurations() {
        MideDor.OnvifMedia.AudioEncoderConfiguration[] result = null;
        if (CommandRunner.TryExecute((OnvifClientFactory factory) => {
            using (MideDor.OnvifMedia.MediaClient client = factory.CreateMediaClient()) {
                result = client.GetAudioEncoderConfigurations();
                if (result == null || result.Length == 0) {
                    throw new MideDor.DevCon.Onvif.Exceptions.OnvifException("Получен пустой список конфигураций видеоэнкодеров");
                }
            }
        })) {
            return result;
        }

        return null;
    }

    /// <summary>
    /// Attaches to activeProfile, so it is usable only after ConfigureVideo has run.
    /// </summary>
    protected bool AddAudioSourceToProfile(MideDor.OnvifMedia.AudioSourceConfiguration source) {
        return CommandRunner.TryExecute((OnvifClientFactory factory) => {
            using (MideDor.OnvifMedia.MediaClient client = factory.CreateMediaClient()) {
                client.AddAudioSourceConfiguration(activeProfile.token, source.token);
            }
        });
    }

    /// <summary>
    /// Also tied to activeProfile; ConfigureAudio calls it only when the profile's current audio
    /// encoder token differs.
    /// </summary>
    protected bool AddAudioEncoderToProfile(MideDor.OnvifMedia.AudioEncoderConfiguration encoder) {
        return CommandRunner.TryExecute((OnvifClientFactory factory) => {
            using (MideDor.OnvifMedia.MediaClient client = factory.CreateMediaClient()) {
                client.AddAudioEncoderConfiguration(activeProfile.token, encoder.token);
            }
        });
    }

    #region Closures

    private bool HasRequiredEncoding(MideDor.OnvifMedia.VideoEncoderConfiguration encoder) {
        return encoder.Encoding == VideoFormatConverter.ConvertFormat(MySubStreamParameters.StreamFormat);
    }

    private bool ProfileHasRequiredEncoding(MideDor.OnvifMedia.Profile profile) {
        return profile.VideoEncoderConfiguration != null && profile.VideoEncoderConfiguration.Encoding == VideoFormatConverter.ConvertFormat(MySubStreamParameters.StreamFormat);
    }

    /// <summary>
    /// Called only on profiles that passed ProfileHasRequiredEncoding, so the encoder configuration
    /// is present.
    /// </summary>
    private RatedProfile<MideDor.OnvifMedia.Profile, int> RateByArea(MideDor.OnvifMedia.Profile profile) {
        return new RatedProfile<MideDor.OnvifMedia.Profile, int>(profile, GetArea(profile.VideoEncoderConfiguration.Resolution));
    }

    private RatedProfile<MideDor.OnvifMedia.Profile, int> RateByVgaDistance(MideDor.OnvifMedia.Profile profile) {
        return new RatedProfile<MideDor.OnvifMedia.Profile, int>(profile, GetDistanceToVga(profile.VideoEncoderConfiguration.Resolution));
    }

    private bool HasExactEncoder(MideDor.OnvifMedia.Profile profile) {
        // Used only on the path where OnvifSubParameters is non-null, so its token can be read
        // without a check.
        return profile.VideoEncoderConfiguration != null && profile.VideoEncoderConfiguration.token == MySubStreamParameters.OnvifSubParameters.VideoEncoderToken;
    }

    private bool MatchesFormatAndResolution(MideDor.OnvifMedia.VideoEncoderConfiguration encoder) {
        return encoder.Encoding == VideoFormatConverter.ConvertFormat(MySubStreamParameters.StreamFormat) && encoder.Resolution != null && encoder.Resolution.Width == MySubStreamParameters.VideoResolution.Width && encoder.Resolution.Height == MySubStreamParameters.VideoResolution.Height;
    }

    private bool MatchesFormat(MideDor.OnvifMedia.VideoEncoderConfiguration encoder) {
        return encoder.Encoding == VideoFormatConverter.ConvertFormat(MySubStreamParameters.StreamFormat);
    }

    private bool IsNotCurrentEncoder(MideDor.OnvifMedia.VideoEncoderConfiguration encoder) {
        // Used only after checking that the active profile has a video encoder configuration.
        return encoder.token != activeProfile.VideoEncoderConfiguration.token;
    }

    /// <summary>
    /// Compares against the generic VideoResolution, not the exact ONVIF sub-parameter resolution.
    /// </summary>
    private bool MatchesResolution(MideDor.OnvifMedia.VideoResolution resolution) {
        return resolution.Width == MySubStreamParameters.VideoResolution.Width && resolution.Height == MySubStreamParameters.VideoResolution.Height;
    }

    #endregion
}
