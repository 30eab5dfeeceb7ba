/*
 * Negotiates a video stream, and optionally audio, with an ONVIF device and produces the RTSP path
 * and port to play it from. Connect runs the steps in a fixed order: it initializes the device,
 * picks or creates a media profile, attaches a video source and an encoder with the requested
 * format, resolution, frame rate and quality, adds audio when sound is on, and then asks the
 * device for the stream URI. The Major and Minor substreams of one device coordinate through two
 * static dictionaries keyed by device address, so one substream never takes the profile or encoder
 * token recorded for the other. Every device call goes through DeviceInvoker.TryInvoke, whose
 * boolean result decides between logging, throwing and falling back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Gardalor;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Basic.Protocols.RtspRtp.Rtsp;
using Basic.Utils.Network;
using MideDor.DevCon.Onvif.Exceptions;
using MideDor.OnvifMedia;

internal class OnvifStreamProvider : RealTimeFrameProviderBase
{
	/// <summary>
	/// The media profile chosen by SetupMediaProfile; most private methods read its token and
	/// configurations, so it must be assigned before any of them run.
	/// </summary>
	private Profile profile;

	public OnvifStreamProvider(ConnectionParameters conParams, SubStreamParameters[] subParams, bool isAlternativeStream, bool isUsingOnlyExternalPort)
		: base(conParams, subParams, isAlternativeStream, isUsingOnlyExternalPort)
	{
	}

	#region Stream parameters

	/// <summary>
	/// Path part of the stream URI returned by the device, set by SetupConnection.
	/// </summary>
	public string RtspMediaPath { get; private set; }

	/// <summary>
	/// Port taken from the stream URI, or 554 when none can be parsed.
	/// </summary>
	public int RtspPort { get; private set; }

	#endregion

	/// <summary>
	/// The order matters: SetupConnection requests the URI for the profile token that
	/// SetupMediaProfile has just chosen.
	/// </summary>
	public void Connect(ConnectionType conType)
	{
		InitializeDevice();
		SetupMediaProfile();
		SetupConnection(conType);
	}

	/// <summary>
	/// Releases this substream's recorded profile and encoder tokens for the device, so the other
	/// substream may select them on its next setup.
	/// </summary>
	public void ClearCachedTokens()
	{
		GetMediaProfileBySubStream()[MySubStreamParameters.StreamType] = null;
		GetMediaEncoderBySubStream()[MySubStreamParameters.StreamType] = null;
	}

	/// <summary>
	/// Never returns null: a failed call is logged and yields an empty list, and a null answer from
	/// the device adds nothing.
	/// </summary>
	public List<Profile> GetProfiles()
	{
		var profiles = new List<Profile>();

		if (!DeviceInvoker.TryInvoke(session => {
			using (var client = session.CreateMediaClient())
			{
				var newProfiles = client.GetProfiles();
				if (newProfiles != null)
					profiles.AddRange(newProfiles);
			}
		}))
			Logger.Error("Не удалось получить профили устройства");

		return profiles;
	}

	#region Private methods

	/// <summary>
	/// Maps the requested connection type to the ONVIF transport; any type not listed here falls
	/// back to RTSP in SetupConnection.
	/// </summary>
	private static readonly Dictionary<ConnectionType, TransportProtocol> _connectionTypeToOnvifTransportProtocolMapper = new Dictionary<ConnectionType, TransportProtocol>()
	{
		{ConnectionType.RTP, TransportProtocol.UDP},
		{ConnectionType.RTSP, TransportProtocol.RTSP},
		{ConnectionType.RTSP_HTTP, TransportProtocol.HTTP},
	};

	/// <summary>
	/// Per device address, the profile token each substream currently holds; shared by every
	/// provider instance in the process.
	/// </summary>
	private static readonly Dictionary<string, Dictionary<StreamTypes, string>> _mediaProfileBySubStreamMapper
		= new Dictionary<string, Dictionary<StreamTypes, string>>();

	/// <summary>
	/// Per device address, the video encoder configuration token each substream currently holds,
	/// used the same way as the profile dictionary.
	/// </summary>
	private static readonly Dictionary<string, Dictionary<StreamTypes, string>> _mediaEncoderBySubStreamMapper
		= new Dictionary<string, Dictionary<StreamTypes, string>>();

	/// <summary>
	/// Lazily creates the device's inner dictionary with a null entry for every StreamTypes value,
	/// so reads through the indexer never throw KeyNotFoundException. The outer lock covers only
	/// creation; callers lock the returned inner dictionary while they read and write tokens.
	/// </summary>
	private Dictionary<StreamTypes, string> GetMediaProfileBySubStream()
	{
		Dictionary<StreamTypes, string> tokens;
		lock (_mediaProfileBySubStreamMapper)
		{
			if (!_mediaProfileBySubStreamMapper.TryGetValue(DeviceAddress, out tokens))
			{
				tokens = new Dictionary<StreamTypes, string>();
				foreach (StreamTypes streamType in Enum.GetValues(typeof(StreamTypes)))
					tokens.Add(streamType, null);
				_mediaProfileBySubStreamMapper.Add(DeviceAddress, tokens);
			}
		}
		return tokens;
	}

	private Dictionary<StreamTypes, string> GetMediaEncoderBySubStream()
	{
		Dictionary<StreamTypes, string> tokens;
		lock (_mediaEncoderBySubStreamMapper)
		{
			if (!_mediaEncoderBySubStreamMapper.TryGetValue(DeviceAddress, out tokens))
			{
				tokens = new Dictionary<StreamTypes, string>();
				foreach (StreamTypes streamType in Enum.GetValues(typeof(StreamTypes)))
					tokens.Add(streamType, null);
				_mediaEncoderBySubStreamMapper.Add(DeviceAddress, tokens);
			}
		}
		return tokens;
	}

	/// <summary>
	/// Attaches a video source configuration to the given profile: channel N of a multi-channel
	/// server uses the N-th configuration, and any other device uses the first one. A failed
	/// listing or attach is only logged and leaves profile.VideoSourceConfiguration untouched.
	/// </summary>
	private void SetupProfile(Profile profile)
	{
		VideoSourceConfiguration[] videoSourceConfigurations;
		if (!GetVideoSorceConfigurations(out videoSourceConfigurations))
		{
			Logger.Error("Не удалось получить список видеоисточников.");
			return;
		}

		// ChannelNum is one-based here; for example ChannelNum 3 with only two configurations
		// yields null and the exception below.
		VideoSourceConfiguration videoConfiguration = ConParams.IsMultiChannelServer
			 ? (ConParams.ChannelNum <= videoSourceConfigurations.Length ? videoSourceConfigurations[ConParams.ChannelNum - 1] : null)
				: videoSourceConfigurations[0];

		if (videoConfiguration == null)
			throw new OnvifException("Указан неверный номер канала");

		if (!DeviceInvoker.TryInvoke(session => {
			using (var client = session.CreateMediaClient())
			{
				client.AddVideoSourceConfiguration(profile.token, videoConfiguration.token);
			}
		}))
		{
			Logger.Error("Не удалось прикрепить конфигурацию видеоисточника");
			return;
		}
		profile.VideoSourceConfiguration = videoConfiguration;
	}

	/// <summary>
	/// Runs entirely under the lock on the device's profile-token dictionary, so the two substreams
	/// of one device pick profiles one at a time and see each other's recorded token.
	/// </summary>
	private Profile GetSuitableMediaProfile(List<Profile> profiles)
	{
		Profile mediaProfile = null;

		var mediaProfileBySubStream = GetMediaProfileBySubStream();

		lock (mediaProfileBySubStream)
		{
			// Ensures enough profiles exist: two when both Major and Minor are used, otherwise
			// one. The new profile joins the candidate list, and the selection below may still
			// replace the value assigned here.
			if (profiles.Count < (IsUsingMajorAndMinor ? 2 : 1))
			{
				mediaProfile = TryToCreateNewProfile();
				profiles.Add(mediaProfile);
			}

			// This substream's own previous token is cleared first so that only the other
			// substream's token excludes a profile.
			mediaProfileBySubStream[MySubStreamParameters.StreamType] = null;
			var otherStreamEncoder = mediaProfileBySubStream[OtherSubStreamParameters.StreamType];

			// The other substream's profile is removed from the candidates so both substreams
			// never share one profile.
			IEnumerable<Profile> profilesPlus = !string.IsNullOrEmpty(otherStreamEncoder)
					? profiles.Where(p => p.token != otherStreamEncoder)
					: profiles;

			if (ConParams.IsMultiChannelServer)
				profilesPlus = GetVideoSourceTokenProfiles(profilesPlus);

			var suitableProfiles = profilesPlus
				.Where(p => p.VideoEncoderConfiguration?.Encoding == MySubStreamParameters.StreamFormat.ConvertFormat())
				.ToList();

			// True when both substreams want the same format but only one profile already encodes
			// it and the other substream has not claimed one yet; widening the search then leaves
			// a second profile for the other substream.
			var isCameraNeedIt =
				suitableProfiles.Count == 1 &&
				IsUsingMajorAndMinor &&
				OtherSubStreamParameters.StreamFormat == MySubStreamParameters.StreamFormat &&
				string.IsNullOrEmpty(otherStreamEncoder);

			// The fallback keeps profiles whose encoder reports resolutions for the requested
			// format, even if the profile currently uses another encoding.
			if (!suitableProfiles.Any() || isCameraNeedIt)
				suitableProfiles =
					GetProfilesWithVideoEncoderCompatible(profilesPlus.ToList())
					.Where(p => p.token != otherStreamEncoder).ToList();

			if (suitableProfiles.Any())
			{
				if (MySubStreamParameters.OnvifSubParameters == null)
				// Default behavior: we are not using concrete OnvifSubParameters
				{
					if (suitableProfiles.Count == 1)
					{
						mediaProfile = suitableProfiles.First();
					}
					else if (MySubStreamParameters.StreamType == StreamTypes.Major)
					{
						// Major takes the candidate with the most pixels; for example 1920x1080
						// (2073600) wins over 1280x720 (921600).
						var withHighestRating = suitableProfiles.Select(
								profile => new {Profile = profile, Rating = GetResolutionPixelsNumber(profile.VideoEncoderConfiguration.Resolution)})
							.OrderByDescending(x => x.Rating).First();
						mediaProfile = withHighestRating.Profile;
					}
					else
					{
						// Minor takes the candidate whose resolution is closest to 640x480, scored
						// by GetResolutionChangeScore; ties keep the earlier profile because
						// OrderBy is stable.
						var withLowestRating =
							suitableProfiles.Where(p => p.token != otherStreamEncoder)
								.Select(
									profile =>
										new {Profile = profile, Rating = GetResolutionChangeScore(profile.VideoEncoderConfiguration.Resolution)})
								.OrderBy(x => x.Rating)
								.FirstOrDefault();

						if (withLowestRating != null)
							mediaProfile = withLowestRating.Profile;
					}
				}
				else
				{
					// With explicit ONVIF parameters, only a profile whose encoder token equals
					// the configured one is accepted; if none matches, a new profile is created
					// below.
					var videoEncoderToken = MySubStreamParameters.OnvifSubParameters.VideoEncoderToken;
					mediaProfile =
						suitableProfiles.FirstOrDefault(
							b => b.VideoEncoderConfiguration?.token == videoEncoderToken);
				}
			}

			if (mediaProfile == null)
			{
				mediaProfile = TryToCreateNewProfile();
			}

			// Recording the token lets the other substream exclude this profile when it runs the
			// same selection.
			mediaProfileBySubStream[MySubStreamParameters.StreamType] = mediaProfile.token;

			return mediaProfile;
		}
	}

	/// <summary>
	/// The profile name depends on the stream type and, on multi-channel servers, gets the channel
	/// number appended; for example Minor on channel 2 gives "mcAltMediaProfile2". An existing
	/// profile with that name is reused rather than created again, so repeated calls do not pile up
	/// profiles.
	/// </summary>
	private Profile TryToCreateNewProfile()
	{
		var mediaProfileName = MySubStreamParameters.StreamType == StreamTypes.Major ? "mcMediaProfile" : "mcAltMediaProfile";
		if (ConParams.IsMultiChannelServer)
			mediaProfileName += ConParams.ChannelNum;

		Profile newProfile = null;
		if (!DeviceInvoker.TryInvoke(session => {
			using (var client = session.CreateMediaClient())
			{
				var profiles = client.GetProfiles();
				newProfile = profiles?.FirstOrDefault(profileNamed => profileNamed.Name == mediaProfileName);

				if (newProfile == null)
				{
					newProfile = client.CreateProfile(mediaProfileName, mediaProfileName);
				}
			}
		}) || newProfile == null)
			throw new OnvifException("Не удалось создать собственный профиль. Готовых профилей на камере нет.");

		SetupProfile(newProfile);

		// After the video source, the first encoder configuration with the requested encoding is
		// attached; if none exists or the attach fails, the profile keeps whatever encoder it had.
		var videoEncoderConfigurations = GetVideoEncoderConfigurations();
		var vecToAssign = videoEncoderConfigurations?.FirstOrDefault(ec => ec.Encoding == MySubStreamParameters.StreamFormat.ConvertFormat());
		if (vecToAssign != null && SetProfileVideoEncoderConfiguration(newProfile, vecToAssign))
			newProfile.VideoEncoderConfiguration = vecToAssign;

		return newProfile;
	}

	/// <summary>
	/// Queries encoder options once per profile that has an encoder token and keeps those profiles
	/// whose options list resolutions for the requested format. Profiles without an encoder or
	/// whose options call fails are skipped.
	/// </summary>
	private List<Profile> GetProfilesWithVideoEncoderCompatible(List<Profile> profiles)
	{
		List<Profile> compatibleProfiles = new List<Profile>();
		var profilesWithVideoEncoder = profiles.Where(p => p.VideoEncoderConfiguration?.token != null);
		foreach (var profile in profilesWithVideoEncoder)
		{
			var videoEncoderConfigurationOptions = GetVideoEncoderConfigurationOptions(profile.token, profile.VideoEncoderConfiguration.token);
			if (videoEncoderConfigurationOptions == null)
				continue;

			switch (MySubStreamParameters.StreamFormat)
			{
				// Mpeg1 is checked against the JPEG options, matching the encoding used for this
				// format elsewhere in the file.
				case VideoStreamFormats.Mpeg1:
					if (videoEncoderConfigurationOptions.JPEG?.ResolutionsAvailable != null)
						compatibleProfiles.Add(profile);
					break;
				case VideoStreamFormats.Mpeg4:
					if (videoEncoderConfigurationOptions.MPEG4?.ResolutionsAvailable != null)
						compatibleProfiles.Add(profile);
					break;
				case VideoStreamFormats.H264:
					if (videoEncoderConfigurationOptions.H264?.ResolutionsAvailable != null)
						compatibleProfiles.Add(profile);
					break;
				default:
					// Any format other than the three handled above aborts the whole search with
					// this exception.
					throw new ArgumentOutOfRangeException($"{MySubStreamParameters.StreamFormat} is not supported encoding by ONVIF");
			}
		}

		return compatibleProfiles;
	}

	private int GetResolutionPixelsNumber(VideoResolution resolution) => resolution.Width * resolution.Height;

	/// <summary>
	/// Squared distance from 640x480; for example 704x576 scores 64*64 + 96*96 = 13312 and 640x360
	/// scores 0 + 120*120 = 14400, so 704x576 is closer.
	/// </summary>
	private int GetResolutionChangeScore(VideoResolution resolution)
	{
		var w = resolution.Width - 640;
		var h = resolution.Height - 480;
		return (w * w) + (h * h);
	}

	/// <summary>
	/// Picks a GOV length from the frame rate: 1.5 times the rate if that is inside the range, else
	/// the rate itself, else the range maximum, and the range minimum when 1.5 times the rate is
	/// below it. For example fps 10 in range 1..60 gives 15; fps 25 in range 1..30 gives 37, which
	/// is not below 30, so 25 is returned.
	/// </summary>
	private static int RecalcGov(int desiredFps, Gardalor.Util.IntRange govRange)
	{
		// Limits
		var gov = 3 * desiredFps / 2;
		if (gov < govRange.Min)
			return govRange.Min;
		if (gov < govRange.Max)
			return gov;

		gov = desiredFps;
		if (gov < govRange.Max)
			return gov;
		return govRange.Max;
	}

	/// <summary>
	/// A configuration conflicts only when the camera's own resolution is not being used and the
	/// configuration's resolution is missing or differs from the requested one.
	/// </summary>
	private bool ContainsConflictSettings(VideoEncoderConfiguration conf)
	{
		if (MySubStreamParameters.IsUsingCamResolutionSetting) return false;

		return conf.Resolution == null ||
			conf.Resolution.Width != MySubStreamParameters.VideoResolution.Width ||
			conf.Resolution.Height != MySubStreamParameters.VideoResolution.Height;
	}

	/// <summary>
	/// Adjusts the given encoder configuration in place and sends it to the device only if at least
	/// one setting changed. The starting value marks a change when the profile's current encoder
	/// uses a different encoding than the configuration.
	/// </summary>
	private void UseConfToSetEncoderConfiguration(VideoEncoderConfiguration conf,
		VideoEncoderConfigurationOptions confOptions)
	{
		var isNeedToSet = profile.VideoEncoderConfiguration?.Encoding != conf.Encoding;

		var onvifParams = MySubStreamParameters.OnvifSubParameters;

		// Resolution: explicit ONVIF parameters set the exact resolution; otherwise, on a
		// conflict, the closest resolution the encoder offers for its encoding is used.
		if (!MySubStreamParameters.IsUsingCamResolutionSetting)
		{
			if (onvifParams != null)
			{
				if (conf.Resolution == null ||
					conf.Resolution.Width != onvifParams.Resolution.Wdith ||
					conf.Resolution.Height != onvifParams.Resolution.Height)
				{
					isNeedToSet = true;
					conf.Resolution = new VideoResolution()
					{
						Width = onvifParams.Resolution.Wdith,
						Height = onvifParams.Resolution.Height
					};
				}
			}
			else if (ContainsConflictSettings(conf))
			{
				isNeedToSet = true;
				var desiredResolution = new VideoResolution()
				{
					Width = MySubStreamParameters.VideoResolution.Width,
					Height = MySubStreamParameters.VideoResolution.Height
				};

				VideoResolution[] resolutions;
				switch (conf.Encoding)
				{
					case VideoEncoding.JPEG:
						resolutions = confOptions.JPEG.ResolutionsAvailable;
						break;
					case VideoEncoding.MPEG4:
						resolutions = confOptions.MPEG4.ResolutionsAvailable;
						break;
					case VideoEncoding.H264:
						resolutions = confOptions.H264.ResolutionsAvailable;
						break;
					default:
						throw new ArgumentOutOfRangeException(
							$"{conf.Encoding} is not valid encoding for ONVIF");
				}

				var closestResolution = GetClosestResolution(desiredResolution, resolutions);
				conf.Resolution = closestResolution;
			}
		}

		///
		/// Framerate Settings
		///
		if (!MySubStreamParameters.IsUsingCamFrameRateSetting)
		{
			// A configuration without rate control gets a new one, so the frame rate limit always
			// has somewhere to go.
			var rateControl = conf.RateControl ?? new VideoRateControl();

			var desiredFps = MySubStreamParameters.LiveFrameRate;
			if (rateControl.FrameRateLimit != desiredFps)
			{
				isNeedToSet = true;

				// When ONVIF parameters give a frame-rate range, the requested rate is clamped
				// into it; for example 30 with range 1..25 becomes 25.
				if (onvifParams?.FrameRateRange != null)
				{
					if (desiredFps > onvifParams.FrameRateRange.Max)
						desiredFps = onvifParams.FrameRateRange.Max;
					else if (desiredFps < onvifParams.FrameRateRange.Min)
						desiredFps = onvifParams.FrameRateRange.Min;
				}

				rateControl.FrameRateLimit = desiredFps;
				conf.RateControl = rateControl;
			}
		}

		///
		/// Compression Level Settings
		/// 
		if (!MySubStreamParameters.IsUsingCamCompressionSetting)
		{
			// The options are fetched here only when the caller passed none; if that call also
			// fails, the quality stays as it is.
			if (confOptions == null)
			{
				confOptions = GetVideoEncoderConfigurationOptions(profile.token, conf.token);
				if (confOptions == null)
					Logger.Error(String.Format("Не удалось получить опции видео энкодера: {0}", conf.token));
			}

			if (confOptions != null)
			{
				var valueRange = MySubStreamParameters.CompressionRange;
				// The compression level is inverted so that higher compression gives lower
				// quality; for example range 0..10 with level 7 gives 3, which Interpolator.To
				// then takes from that range to the camera's quality range.
				var desiredCompressionLevel = valueRange.MaxValue - MySubStreamParameters.CompressionLevel;

				// When the camera reports no QualityRange, the default runs from 0 to 100.
				var qrawRange = confOptions.QualityRange ?? new MideDor.OnvifMedia.IntRange() { Max = 100, Min = 0 };
				var desiredQuality = (float)Interpolator.To(desiredCompressionLevel, valueRange.MinValue, valueRange.MaxValue, qrawRange.Min, qrawRange.Max);

				if (Math.Abs(conf.Quality - desiredQuality) > 1)
				// Not default comparision due to conf.Quality parameter is calculated float.
				{
					isNeedToSet = true;
					conf.Quality = desiredQuality;
				}
			}
		}

		// The encoding is always set to the requested format, and a differing value counts as a
		// change.
		if (conf.Encoding != MySubStreamParameters.StreamFormat.ConvertFormat())
			isNeedToSet = true;
		conf.Encoding = MySubStreamParameters.StreamFormat.ConvertFormat();

		if (onvifParams != null)
		{
			// GOV length is set only when ONVIF parameters are given, for a single stream or for
			// the Minor stream, and only when a GovRange with a nonzero maximum is supplied; it
			// reuses the same frame-rate clamping.
			if (!IsUsingMajorAndMinor || MySubStreamParameters.StreamType == StreamTypes.Minor)
			{
				if (!MySubStreamParameters.IsUsingCamFrameRateSetting && onvifParams.GovRange != null && onvifParams.GovRange.Max != 0)
				{
					isNeedToSet = true;

					var desiredFps = MySubStreamParameters.LiveFrameRate;

					if (onvifParams.FrameRateRange != null)
					{
						if (desiredFps > onvifParams.FrameRateRange.Max)
							desiredFps = onvifParams.FrameRateRange.Max;
						else if (desiredFps < onvifParams.FrameRateRange.Min)
							desiredFps = onvifParams.FrameRateRange.Min;
					}

					if (conf.Encoding == VideoEncoding.H264) {
						if (conf.H264 == null)
							conf.H264 = new H264Configuration();

						conf.H264.GovLength = RecalcGov(desiredFps, onvifParams.GovRange);
					}
					else if (conf.Encoding == VideoEncoding.MPEG4) {
						if (conf.MPEG4 == null)
							conf.MPEG4 = new Mpeg4Configuration();

						conf.MPEG4.GovLength = RecalcGov(desiredFps, onvifParams.GovRange);
					}
				}
			}
		}

		// A failed write is only logged, so setup continues with the device's previous encoder
		// settings.
		if (isNeedToSet)
		{
			if (!SetVideoEncoderConfiguration(conf))
			{
				Logger.Error("Не удалось применить настройки энкодера");
			}
		}
	}

	/// <summary>
	/// Chooses an encoder configuration for this substream in several passes: an exact match on
	/// encoding and resolution, or only on encoding when the camera's resolution is used, then a
	/// scan through the encoder options. The options out parameter is filled only by the scan, so
	/// it stays null when an earlier pass succeeds.
	/// </summary>
	private VideoEncoderConfiguration PrepareVideoEncoderConfig(out VideoEncoderConfigurationOptions confOptions) // configurationOutput
	{
		confOptions = null;
		var videoEncoderConfigurations = GetVideoEncoderConfigurations();

		VideoEncoderConfiguration selectedConfig = null;
		if (videoEncoderConfigurations != null)
		{
			// The encoder already taken by the other substream is skipped.
			var mediaEncoderBySubStream = GetMediaEncoderBySubStream();
			var otherMediaEncoderToken = mediaEncoderBySubStream[OtherSubStreamParameters.StreamType];
			var configs = new List<VideoEncoderConfiguration>(
					string.IsNullOrEmpty(otherMediaEncoderToken)
						? videoEncoderConfigurations
						: videoEncoderConfigurations.Where(conf => conf.token != otherMediaEncoderToken));

			// On multi-channel servers, configurations whose token contains the first run of
			// digits from the profile's current encoder token are moved to the front; for example
			// a token ending in "2" puts every token containing "2" first. OrderBy sorts false
			// before true and keeps the original order otherwise.
			if (ConParams.IsMultiChannelServer && profile.VideoEncoderConfiguration != null)
			{
				var numOnly = Regex.Match(profile.VideoEncoderConfiguration.token, @"\d+").ToString();

				if (!string.IsNullOrEmpty(numOnly))
					configs = configs.OrderBy(b => !b.token.Contains(numOnly)).ToList();
			}

			if (MySubStreamParameters.IsUsingCamResolutionSetting == false)
			///
			/// Сlarification: IsUsingCamResolutionSetting is true if user use CAM or automatic mode
			/// to retrieve the frame size. Also we find configuration with resolution that is
			/// required.
			/// 
			{
				selectedConfig = configs.FirstOrDefault(config => {
					return config.Encoding == MySubStreamParameters.StreamFormat.ConvertFormat()
					       && config.Resolution?.Width == MySubStreamParameters.VideoResolution.Width
					       && config.Resolution?.Height == MySubStreamParameters.VideoResolution.Height;
				});
			}
			else
			{
				/// Selecting at least some of configurations where encoding type is matched.
				selectedConfig = configs.FirstOrDefault(config => {
					return config.Encoding == MySubStreamParameters.StreamFormat.ConvertFormat();
				});
			}

			///
			/// Сlarification: we should select at least any VideoEncoderConfiguration to be incompibitility limit. For cameras with
			///	individual encoding capabilities to each token. For example, Vivotek 7133.
			/// 
			if (selectedConfig == null)
			{
				// The profile's current encoder is tried first in the scan because the false
				// result of the comparison sorts ahead.
				if (profile.VideoEncoderConfiguration != null)
				{
					configs = new List<VideoEncoderConfiguration>(configs.OrderBy(b => b.token != profile.VideoEncoderConfiguration.token));
				}

				foreach (var conf in configs)
				{
					confOptions = GetVideoEncoderConfigurationOptions(profile.token, conf.token);
					if (confOptions == null)
					{
						Logger.Error(String.Format("Не удалось получить опции видео энкодера: {0}", conf.token));
					}
					else
					{
						VideoResolution[] availableResolutions;

						// The encoding is set from the requested format only when the options
						// describe that format; configurations that cannot produce it are skipped.
						if (confOptions.H264 != null && MySubStreamParameters.StreamFormat == VideoStreamFormats.H264)
						{
							conf.Encoding = VideoEncoding.H264;
							availableResolutions = confOptions.H264.ResolutionsAvailable;
						}
						else if (confOptions.JPEG != null && MySubStreamParameters.StreamFormat == VideoStreamFormats.Mpeg1)
						{
							conf.Encoding = VideoEncoding.JPEG;
							availableResolutions = confOptions.JPEG.ResolutionsAvailable;
						}
						else if (confOptions.MPEG4 != null && MySubStreamParameters.StreamFormat == VideoStreamFormats.Mpeg4)
						{
							conf.Encoding = VideoEncoding.MPEG4;
							availableResolutions = confOptions.MPEG4.ResolutionsAvailable;
						}
						else
							continue;

						if (!MySubStreamParameters.IsUsingCamResolutionSetting)
						{
							if (availableResolutions != null && availableResolutions.Any(b =>
							{
								return b.Width == MySubStreamParameters.VideoResolution.Width &&
								       b.Height == MySubStreamParameters.VideoResolution.Height;
							}))
							{
								selectedConfig = conf;
								break;
							}

							// With only one candidate, it is taken as long as it lists any
							// resolutions, even without the exact one;
							// UseConfToSetEncoderConfiguration later picks the closest resolution.
							if (configs.Count == 1 && availableResolutions != null)
								selectedConfig = conf;
						}
						else
						{
							selectedConfig = conf;
							break;
						}
					}
				}
			}
		}

		return selectedConfig;
	}

	/// <summary>
	/// Returns the entry with the smallest sum of width and height differences, the first one on
	/// ties, or the requested resolution itself when the array is empty. For example, asking for
	/// 1280x720 among 1920x1080 (diff 1000) and 1280x960 (diff 240) yields 1280x960.
	/// </summary>
	private static VideoResolution GetClosestResolution(VideoResolution src, VideoResolution[] resolutions)
	{
		var found = 0;
		var changeScore = Double.MaxValue;

		for (var i = 0; i < resolutions.Length; i++)
		{
			var temp = resolutions[i];

			var roughCalculation = Math.Abs(temp.Width - src.Width) + Math.Abs(temp.Height - src.Height);
			if (roughCalculation < changeScore)
			{
				changeScore = roughCalculation;
				found = i;
			}
		}
		return resolutions.Any() ? resolutions[found] : src;
	}

	/// <summary>
	/// Ensures the profile has a video source, chooses an encoder configuration, applies the
	/// requested settings to it, and finally attaches it to the profile if it is not attached
	/// already.
	/// </summary>
	private void SetupMajorOrMinorProfileAndEncoder()
	{
		if (profile.VideoSourceConfiguration == null)
			SetupProfile(profile);

		VideoEncoderConfiguration selectedEncoderConfig;
		VideoEncoderConfigurationOptions confOptions = null;
		var onvifParams = MySubStreamParameters.OnvifSubParameters;

		// An explicit encoder token bypasses the shared encoder dictionary: the configuration must
		// exist on the device, otherwise setup fails.
		if (!string.IsNullOrEmpty(onvifParams?.VideoEncoderToken))
		{
			// If we are using exact token then we check that profile has its token.
			// Also we should double check that current profile has specified encoder.
			if (profile.VideoEncoderConfiguration == null ||
				profile.VideoEncoderConfiguration.token != onvifParams.VideoEncoderToken)
			{
				var videoEncoderConfigurations = GetVideoEncoderConfigurations();
				if (videoEncoderConfigurations == null)
					throw new OnvifException("Не удалось получить список видеоэнкодеров");

				selectedEncoderConfig = videoEncoderConfigurations.FirstOrDefault(b => b.token == onvifParams.VideoEncoderToken);
				if (selectedEncoderConfig == null)
					throw new OnvifException($"Не удалось найти конфигурацию видео энкодера по заданному токену: {onvifParams.VideoEncoderToken}");
			}
			else
			{
				selectedEncoderConfig = profile.VideoEncoderConfiguration;
			}
		}
		else
		{
			var mediaEncoderBySubStream = GetMediaEncoderBySubStream();
			// The lock makes clearing this substream's slot, reading the other substream's token
			// and recording the new one a single step against the other substream.
			lock (mediaEncoderBySubStream)
			{
				mediaEncoderBySubStream[MySubStreamParameters.StreamType] = null;

				// The profile's current encoder is kept when it already has the right encoding and
				// is not held by the other substream, unless its resolution conflicts with the
				// request.
				if (profile.VideoEncoderConfiguration?.Encoding == MySubStreamParameters.StreamFormat.ConvertFormat() &&
					profile.VideoEncoderConfiguration?.token != mediaEncoderBySubStream[OtherSubStreamParameters.StreamType])
				{
					selectedEncoderConfig = ContainsConflictSettings(profile.VideoEncoderConfiguration)
						? PrepareVideoEncoderConfig(out confOptions)
						: profile.VideoEncoderConfiguration;

					// When no better configuration is found, the profile's current encoder is used
					// anyway and its options are fetched for the later resolution and quality
					// adjustment.
					if (selectedEncoderConfig == null)
					{
						selectedEncoderConfig = profile.VideoEncoderConfiguration;
						confOptions = GetVideoEncoderConfigurationOptions(profile.token, profile.VideoEncoderConfiguration.token);
					}
				}
				else
				{
					selectedEncoderConfig = PrepareVideoEncoderConfig(out confOptions);
				}

				if (selectedEncoderConfig == null)
					throw new OnvifException($"Невозможно подобрать подходящий энкодер при заданном формате {MySubStreamParameters.StreamFormat}");

				mediaEncoderBySubStream[MySubStreamParameters.StreamType] = selectedEncoderConfig.token;
			}
		}

		// Settings are written before the attach, so the encoder already has the requested values
		// when it is linked to the profile.
		UseConfToSetEncoderConfiguration(selectedEncoderConfig, confOptions);

		if (profile.VideoEncoderConfiguration?.token != selectedEncoderConfig.token)
		{
			if (SetProfileVideoEncoderConfiguration(profile, selectedEncoderConfig))
				profile.VideoEncoderConfiguration = selectedEncoderConfig;
			else
				Logger.Error("Не удалось прикрепить конфигурацию видеоэнкодера");
		}
	}

	/// <summary>
	/// Returns true when sound is on and the profile has, or has just been given, an audio source
	/// configuration; SetupMediaProfile configures the audio encoder only in that case.
	/// </summary>
	private bool SetupAudioSource()
	{
		if (!ConParams.IsSoundOn) return false;

		if (string.IsNullOrEmpty(profile.AudioSourceConfiguration?.SourceToken))
		{
			AudioSourceConfiguration[] availableSourceConfigs;
			if (!GetAudioSourceConfigurations(out availableSourceConfigs))
			{
				Logger.Error("Не удалось получить конфигурации аудио-источников");
				return false;
			}
			AudioSourceConfiguration sourceConfigToSet;
			if (ConParams.IsMultiChannelServer)
			{
				int channel = ConParams.ChannelNum - 1;
				// Configurations are grouped by source token in sorted order, and the zero-based
				// channel index selects a group; for example channel 2 takes the first
				// configuration of the second source.
				var configsByToken = availableSourceConfigs.OrderBy(x => x.SourceToken).GroupBy(x => x.SourceToken).ToList();
				if (channel >= configsByToken.Count)
				{
					Logger.Error("Нельзя подобрать аудио-конфигурацию под заданный канал");
					return false;
				}
				sourceConfigToSet = configsByToken[channel].First();
			}
			else
			{
				sourceConfigToSet = availableSourceConfigs.First();
			}
			if (!AddAudioSourceConfiguration(sourceConfigToSet))
			{
				Logger.Error("Не удалось прикрепить аудио-конфигурацию");
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Selects an audio encoder with the highest sample rate and, among those, the highest bitrate,
	/// and attaches it unless the profile already uses that token. Failures are only logged.
	/// </summary>
	private void SetupAudioEncoding()
	{
		if (!ConParams.IsSoundOn) return;

		IEnumerable<AudioEncoderConfiguration> encoders = GetAudioEncoderConfigurations();
		if (encoders == null)
		{
			Logger.Error("Не удалось получить список аудио-энкодеров");
			return;
		}
		if (ConParams.IsMultiChannelServer)
		{
			int channel = ConParams.ChannelNum - 1;
			// Grouping is by configuration token, so on multi-channel servers the channel index
			// selects the N-th token in sorted order.
			var configsByToken = encoders.OrderBy(x => x.token).GroupBy(x => x.token).ToList();
			if (channel >= configsByToken.Count)
			{
				Logger.Error("Нельзя подобрать аудио-энкодер под заданный канал");
				return;
			}
			encoders = configsByToken[channel];
		}
		var encodersWithMaxSampleRate = encoders.Where(x => x.SampleRate == encoders.Max(y => y.SampleRate)).ToList();
		var configToSet = encodersWithMaxSampleRate.Where(x => x.Bitrate == encodersWithMaxSampleRate.Max(y => y.Bitrate)).First();
		if (!(profile.AudioEncoderConfiguration?.token == configToSet.token))
		{
			if (!AddAudioEncoderConfiguration(configToSet))
			{
				Logger.Error("Не удалось прикрепить аудио-энкодер");
			}
		}
	}

	/// <summary>
	/// The profile field is assigned first because every later step reads it.
	/// </summary>
	private void SetupMediaProfile()
	{
		profile = GetProfile();
		SetupMajorOrMinorProfileAndEncoder();
		if (SetupAudioSource())
			SetupAudioEncoding();
	}

	/// <summary>
	/// A profile named in the substream settings is returned directly when it exists, without
	/// recording its token in the shared dictionary; otherwise the automatic selection runs.
	/// </summary>
	private Profile GetProfile()
	{
		var onvifProfiles = GetProfiles();

		if (!MySubStreamParameters.IsUsingCamProfileSetting)
		{
			var profile = onvifProfiles.Find(b => b.Name == MySubStreamParameters.Profile);

			if (profile != null) return profile;
		}

		Profile selectedProfile = GetSuitableMediaProfile(onvifProfiles);

		return selectedProfile;
	}

	/// <summary>
	/// Requests an RTP unicast stream URI for the chosen profile over the mapped transport and
	/// splits it into path and port; a failed call or a null URI throws.
	/// </summary>
	private void SetupConnection(ConnectionType conType)
	{

		TransportProtocol transportToSet;
		if (!_connectionTypeToOnvifTransportProtocolMapper.TryGetValue(conType, out transportToSet))
		{
			transportToSet = TransportProtocol.RTSP;
		}
		var desiredTransport = new StreamSetup()
		{
			Stream = StreamType.RTPUnicast,
			Transport = new Transport()
			{
				Protocol = transportToSet
			}
		};

		MediaUri resultUri = null;
		if (!DeviceInvoker.TryInvoke(session => {
			using (var client = session.CreateMediaClient())
			{
				resultUri = client.GetStreamUri(desiredTransport, profile.token);
			}
		}) || resultUri == null)
			throw new OnvifException($"Не удалось получить медиа-путь для заданного профиля: {profile.token}");

		var fullMediaPath = resultUri.Uri.Substring("rtsp://".Length);
		RtspMediaPath = NetworkAddressHelper.GetAddressPart(fullMediaPath, AddressPart.Path, fullMediaPath);
		var port = NetworkAddressHelper.GetAddressPart(fullMediaPath, AddressPart.Port, "");
		// When no port can be parsed, 554, the standard RTSP port, is used.
		RtspPort = int.TryParse(port, out var v) ? v : 554;

		Logger.Message("mediaPath=" + fullMediaPath + " onvifStreamInfo.rtspMediaPath=" + RtspMediaPath);
	}

	/// <summary>
	/// Returns true with a non-empty array when the device call succeeds; a null or empty list
	/// raises an OnvifException inside the delegate instead of being returned.
	/// </summary>
	private bool GetVideoSorceConfigurations(out VideoSourceConfiguration[] configurations)
	{
		VideoSourceConfiguration[] resultConfigs = null;
		if (DeviceInvoker.TryInvoke(session => {
			using (var client = session.CreateMediaClient())
			{
				resultConfigs = client.GetVideoSourceConfigurations();
				if (resultConfigs == null || resultConfigs.Length == 0)
					throw new OnvifException("Получен пустой список видео источников");
			}
		}))
		{
			configurations = resultConfigs;
			return true;
		}
		configurations = null;
		return false;
	}

	/// <summary>
	/// Returns null when the device call fails; a null or empty list is raised as an OnvifException
	/// inside the delegate and not handed back to the caller.
	/// </summary>
	private VideoEncoderConfiguration[] GetVideoEncoderConfigurations()
	{
		VideoEncoderConfiguration[] resultConfigs = null;
		if (!DeviceInvoker.TryInvoke(session => {
			using (var client = session.CreateMediaClient())
			{
				resultConfigs = client.GetVideoEncoderConfigurations();
				if (resultConfigs == null || resultConfigs.Length == 0)
					throw new OnvifException("Получен пустой список конфигураций видеоэнкодеров");
			}
		}))
			return null;
		return resultConfigs;
	}

	/// <summary>
	/// Takes the profile as a parameter rather than the field, so TryToCreateNewProfile can use it
	/// for a profile other than the current one.
	/// </summary>
	private bool SetProfileVideoEncoderConfiguration(Profile profile, VideoEncoderConfiguration conf)
	{
		return DeviceInvoker.TryInvoke(session => {
			using (var client = session.CreateMediaClient())
			{
				client.AddVideoEncoderConfiguration(profile.token, conf.token);
			}
		});
	}

	/// <summary>
	/// The client call takes the configuration token first and the profile token second. Returns
	/// null when the call fails.
	/// </summary>
	private VideoEncoderConfigurationOptions GetVideoEncoderConfigurationOptions(string profileToken, string configToken)
	{
		VideoEncoderConfigurationOptions resultConfigOptions = null;
		if (DeviceInvoker.TryInvoke(session => {
			using (var client = session.CreateMediaClient())
			{
				resultConfigOptions = client.GetVideoEncoderConfigurationOptions(configToken, profileToken);
			}
		}))
			return resultConfigOptions;

		return null;
	}

	/// <summary>
	/// Writes the whole configuration to the device and reports only whether the call succeeded.
	/// </summary>
	private bool SetVideoEncoderConfiguration(VideoEncoderConfiguration conf)
	{
		var resultFlag = DeviceInvoker.TryInvoke(session => {
			using (var client = session.CreateMediaClient())
			{
				client.SetVideoEncoderConfiguration(conf, false);
			}
		});
		return resultFlag;
	}

	/// <summary>
	/// Mirrors GetVideoSorceConfigurations for audio sources: true only with a non-empty array.
	/// </summary>
	private bool GetAudioSourceConfigurations(out AudioSourceConfiguration[] configurations)
	{
		AudioSourceConfiguration[] resultConfigs = null;
		if (DeviceInvoker.TryInvoke(session => {
			using (var client = session.CreateMediaClient())
			{
				resultConfigs = client.GetAudioSourceConfigurations();
				if (resultConfigs == null || resultConfigs.Length == 0)
					throw new OnvifException("Получен пустой список аудио источников");
			}
		}))
		{
			configurations = resultConfigs;
			return true;
		}
		configurations = null;
		return false;
	}

	/// <summary>
	/// Returns null when the call fails or the device reports no audio encoder configurations.
	/// </summary>
	private AudioEncoderConfiguration[] GetAudioEncoderConfigurations()
	{
		AudioEncoderConfiguration[] resultConfigs = null;
		if (DeviceInvoker.TryInvoke(session => {
			using (var client = session.CreateMediaClient())
			{
				resultConfigs = client.GetAudioEncoderConfigurations();
				if (resultConfigs == null || resultConfigs.Length == 0)
					throw new OnvifException("Получен пустой список конфигураций видеоэнкодеров");
			}
		}))
			return resultConfigs;
		return null;
	}

	/// <summary>
	/// Attaches the given audio source configuration to the current profile field and reports
	/// whether the call succeeded.
	/// </summary>
	private bool AddAudioSourceConfiguration(AudioSourceConfiguration conf)
	{
		return DeviceInvoker.TryInvoke(session => {
			using (var client = session.CreateMediaClient())
			{
				client.AddAudioSourceConfiguration(profile.token, conf.token);
			}
		});
	}

	/// <summary>
	/// Attaches the given audio encoder configuration to the current profile field and reports
	/// whether the call succeeded.
	/// </summary>
	private bool AddAudioEncoderConfiguration(AudioEncoderConfiguration conf)
	{
		return DeviceInvoker.TryInvoke(session => {
			using (var client = session.CreateMediaClient())
			{
				client.AddAudioEncoderConfiguration(profile.token, conf.token);
			}
		});
	}

	#endregion

}
