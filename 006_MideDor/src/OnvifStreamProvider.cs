/*
 * Connects to an ONVIF camera's media service and prepares one stream. It picks or creates a media
 * profile and fits a video encoder to the requested format, resolution, frame rate and
 * compression. It then optionally attaches audio, asks the device for the stream URI, and stores
 * the path and port. Connect runs these steps in a fixed order, and the _profile field set by
 * SetupProfile is read by every later step. Two token caches keyed by stream type let the main and
 * alternative streams claim different profiles and encoders, so each selection step skips the
 * other stream's token. Every device call goes through RequestExecutor.ExecuteWithRetry with a
 * MediaClient created for that call and disposed after it.
 */
using System;
using System.Collections.Concurrent;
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
using Gardalor.ClientServer.Onvif.ServiceReferences.Schema;
using StreamType = Gardalor.ClientServer.Onvif.ServiceReferences.Schema.StreamType;
using TransportProtocol = Gardalor.ClientServer.Onvif.ServiceReferences.Schema.TransportProtocol;
using VideoEncoding = Gardalor.ClientServer.Onvif.ServiceReferences.Schema.VideoEncoding;

internal class OnvifStreamProvider : OnvifClient
{
	/// <summary>
	/// Maps the caller's connection type to the transport requested from GetStreamUri; TCP is
	/// requested as RTSP, that is, RTP carried over the RTSP connection. Connection types missing
	/// from this map fall back to RTSP in RequestStreamPath.
	/// </summary>
	private static readonly Dictionary<ConnectionType, TransportProtocol> TransportByConnectionType = new Dictionary<ConnectionType, TransportProtocol>
	{
		{ ConnectionType.Udp, TransportProtocol.UDP },
		{ ConnectionType.Tcp, TransportProtocol.RTSP },
		{ ConnectionType.Http, TransportProtocol.HTTP }
	};

	/// <summary>
	/// Profile chosen for the current stream. FindProfile sets it, and the encoder, audio and
	/// stream-URI steps read it, so they must run after SetupProfile.
	/// </summary>
	private Profile _profile;

	public OnvifStreamProvider(ConnectionParameters conParams, SubStreamParameters[] subParams, bool isAlternativeStream, bool isUsingOnlyExternalPort)
		: base(conParams, subParams, isAlternativeStream, isUsingOnlyExternalPort)
	{
	}

	public override void Connect(ConnectionType connectionType)
	{
		LoadCapabilities();
		// The order matters here: SetupProfile fills _profile, whose token RequestStreamPath
		// needs.
		SetupProfile();
		RequestStreamPath(connectionType);
	}

	/// <summary>
	/// Clears the current stream type's entries in both token caches. After that, the next
	/// selection for the other stream no longer skips the profile and encoder this stream had
	/// claimed.
	/// </summary>
	public override void ResetStreamCache()
	{
		ConcurrentDictionary<StreamTypes, string> profileTokens = GetProfileTokenCache();
		profileTokens[CurrentStreamParameters.StreamType] = null;
		ConcurrentDictionary<StreamTypes, string> encoderTokens = GetAltProfileTokenCache();
		encoderTokens[CurrentStreamParameters.StreamType] = null;
	}

	public override List<INamedItem> GetProfiles()
	{
		List<INamedItem> profiles = new List<INamedItem>();
		// If the request fails, the failure is only logged and the returned list stays empty.
		bool success = RequestExecutor.ExecuteWithRetry(context =>
		{
			using (MediaClient client = context.CreateMediaClient())
			{
				Profile[] loaded = client.GetProfiles();
				if (loaded != null)
				{
					profiles.AddRange(loaded);
				}
			}
		});
		if (!success)
		{
			Logger.Warning("Failed to get profiles from the device");
		}
		return profiles;
	}

	/// <summary>Nothing is held between requests: each opens and closes its own client.</summary>
	public override void Disconnect()
	{
	}

	/// <summary>The media service (profile S) reports no detection rules.</summary>
	public override List<INamedItem> GetDetectionRules()
	{
		return new List<INamedItem>();
	}

	/// <summary>
	/// Pixel count used to rank main-stream candidates; e.g. 1920x1080 rates 2073600 and wins over
	/// 1280x720 at 921600.
	/// </summary>
	private static int GetArea(VideoResolution resolution)
	{
		return resolution.Width * resolution.Height;
	}

	/// <summary>
	/// Rating for sub-stream candidates, computed by DistanceSquaredFromCenter on the width and
	/// height; SelectProfile takes the lowest rating.
	/// </summary>
	private static int GetSubStreamRating(VideoResolution resolution)
	{
		return DistanceSquaredFromCenter(resolution.Width, resolution.Height);
	}

	/// <summary>
	/// Derives a GOV length of 1.5 times the frame rate, using integer division, and raises it to
	/// the range minimum. If that value reaches the maximum, the frame rate itself is tried before
	/// capping at the maximum. E.g. 25 fps with range 1..60 gives 37; with range 1..30, 37 is too
	/// big, so 25 is used; with range 1..20 the result is 20.
	/// </summary>
	private static int RecalcGov(int desiredFps, Gardalor.Util.IntRange govRange)
	{
		int gov = desiredFps * 3 / 2;
		if (gov < govRange.Min)
		{
			return govRange.Min;
		}
		if (gov < govRange.Max)
		{
			return gov;
		}
		gov = desiredFps;
		if (gov < govRange.Max)
		{
			return gov;
		}
		return govRange.Max;
	}

	/// <summary>
	/// Takes the available resolution with the smallest summed width and height difference. Ties
	/// keep the earlier entry, and an empty list returns the desired size. E.g. for 1280x720,
	/// 1280x960 (distance 240) beats 1920x1080 (distance 1000).
	/// </summary>
	private static VideoResolution FindNearestResolution(VideoResolution desired, VideoResolution[] available)
	{
		int bestIndex = 0;
		double bestDistance = double.MaxValue;
		for (int i = 0; i < available.Length; i++)
		{
			VideoResolution resolution = available[i];
			double distance = Math.Abs(resolution.Width - desired.Width) + Math.Abs(resolution.Height - desired.Height);
			if (distance < bestDistance)
			{
				bestDistance = distance;
				bestIndex = i;
			}
		}
		return available.Any() ? available[bestIndex] : desired;
	}

	private void AddVideoSourceToProfile(Profile profile)
	{
		VideoSourceConfiguration[] sources;
		// If the sources can't be read, the profile is left without a video source and only a
		// warning is logged.
		if (!TryGetVideoSources(out sources))
		{
			Logger.Warning("Failed to get video sources from the device.");
			return;
		}
		VideoSourceConfiguration source;
		// ChannelNum counts from 1, so channel 1 uses the first source configuration; a channel
		// number above the source count throws.
		if (ConParams.IsMultiChannelServer)
		{
			int index = ConParams.ChannelNum - 1;
			if (ConParams.ChannelNum > sources.Length)
			{
				throw new OnvifException("Invalid channel number specified");
			}
			source = sources[index];
		}
		else
		{
			source = sources[0];
		}
		bool success = RequestExecutor.ExecuteWithRetry(context =>
		{
			using (MediaClient client = context.CreateMediaClient())
			{
				client.AddVideoSourceConfiguration(profile.token, source.token);
			}
		});
		// profile.VideoSourceConfiguration is set only after the device accepts the attach, so a
		// failed attach leaves the local profile unchanged.
		if (!success)
		{
			Logger.Warning("Failed to set video source");
			return;
		}
		profile.VideoSourceConfiguration = source;
	}

	/// <summary>
	/// Picks the current stream's profile from the device list, avoiding the one the other stream
	/// holds, and records its token in the profile cache. When nothing fits, a custom profile is
	/// created.
	/// </summary>
	private Profile SelectProfile(List<Profile> profiles)
	{
		Profile selected = null;
		ConcurrentDictionary<StreamTypes, string> profileTokens = GetProfileTokenCache();
		// Each stream needs its own profile when other sub-stream parameters exist. If the device
		// has fewer profiles than needed, a custom profile is created up front and added to the
		// candidates.
		int requiredCount = HasOtherSubParams ? 2 : 1;
		if (profiles.Count < requiredCount)
		{
			selected = CreateCustomProfile();
			profiles.Add(selected);
		}
		// The stream's own earlier claim is cleared first, so only the other stream's token
		// filters the candidates.
		profileTokens[CurrentStreamParameters.StreamType] = null;
		string otherToken = profileTokens[OtherSubStreamParameters.StreamType];
		IEnumerable<Profile> candidates;
		if (string.IsNullOrEmpty(otherToken))
		{
			candidates = profiles;
		}
		else
		{
			candidates = profiles.Where(p => p.token != otherToken);
		}
		if (ConParams.IsMultiChannelServer)
		{
			candidates = FilterProfilesByChannel(candidates);
		}
		List<Profile> matching = candidates.Where(HasRequestedEncoding).ToList();
		// Suppose exactly one profile has the requested encoding, both streams want the same
		// format and the other stream has claimed nothing yet; taking that profile would leave the
		// other stream without a match. In that case, and when nothing matches, the search widens
		// to any profile whose encoder options list resolutions for the format. This wider search
		// runs over the full profile list rather than the channel-filtered one.
		bool onlyOneForBothStreams = matching.Count == 1 && HasOtherSubParams
			&& OtherSubStreamParameters.StreamFormat == CurrentStreamParameters.StreamFormat
			&& string.IsNullOrEmpty(otherToken);
		if (!matching.Any() || onlyOneForBothStreams)
		{
			matching = FilterProfilesByFormatSupport(profiles).Where(p => p.token != otherToken).ToList();
		}
		if (matching.Any())
		{
			// Without exact ONVIF parameters, a single candidate is taken as is. The main stream
			// takes the largest pixel area, and the alternative stream takes the lowest
			// GetSubStreamRating, skipping the other stream's profile.
			if (CurrentStreamParameters.OnvifSubParameters == null)
			{
				if (matching.Count == 1)
				{
					selected = matching.First();
				}
				else if (CurrentStreamParameters.StreamType == StreamTypes.Main)
				{
					selected = matching
						.Select(p => new { Profile = p, Rating = GetArea(p.VideoEncoderConfiguration.Resolution) })
						.OrderByDescending(x => x.Rating)
						.First().Profile;
				}
				else
				{
					var best = matching
						.Where(p => p.token != otherToken)
						.Select(p => new { Profile = p, Rating = GetSubStreamRating(p.VideoEncoderConfiguration.Resolution) })
						.OrderBy(x => x.Rating)
						.FirstOrDefault();
					if (best != null)
					{
						selected = best.Profile;
					}
				}
			}
			else
			{
				// With exact parameters, only a profile whose encoder token equals the requested
				// one qualifies; if none does, a custom profile is created below.
				string encoderToken = CurrentStreamParameters.OnvifSubParameters.VideoEncoderToken;
				selected = matching.FirstOrDefault(p => p.VideoEncoderConfiguration?.token == encoderToken);
			}
		}
		if (selected == null)
		{
			selected = CreateCustomProfile();
		}
		// Recording the token lets the other stream's later selection exclude this profile.
		profileTokens[CurrentStreamParameters.StreamType] = selected.token;
		return selected;
	}

	private Profile CreateCustomProfile()
	{
		Profile customProfile = null;
		bool success = RequestExecutor.ExecuteWithRetry(context =>
		{
			using (MediaClient client = context.CreateMediaClient())
			{
				// The name depends on the stream type and, on multi-channel servers, gets the
				// channel number appended, e.g. "mcAltMediaProfile3" for channel 3. A device
				// profile with that name is reused rather than created again.
				string profileName = CurrentStreamParameters.StreamType == StreamTypes.Main ? "mcMediaProfile" : "mcAltMediaProfile";
				if (ConParams.IsMultiChannelServer)
				{
					profileName = profileName + ConParams.ChannelNum;
				}
				Profile[] existing = client.GetProfiles();
				customProfile = existing.FirstOrDefault(p => p.Name == profileName) ?? client.CreateProfile(profileName, profileName);
			}
		});
		if (!success || customProfile == null)
		{
			throw new OnvifException("Failed to create custom profile. There are no ready profiles on the camera.");
		}
		// After the video source, the first encoder configuration with the requested encoding is
		// attached. The profile's encoder field is updated only if the device accepts it;
		// otherwise SetupVideoEncoder finds no current encoder and searches for one.
		AddVideoSourceToProfile(customProfile);
		VideoEncoderConfiguration[] encoders = GetVideoEncoders();
		VideoEncoderConfiguration encoder = encoders != null ? encoders.FirstOrDefault(IsRequestedEncoding) : null;
		if (encoder != null && TryAttachEncoder(customProfile, encoder))
		{
			customProfile.VideoEncoderConfiguration = encoder;
		}
		return customProfile;
	}

	/// <summary>
	/// Keeps profiles that have an encoder configuration whose options list resolutions for the
	/// requested format; each profile costs one options request. A format other than MJPEG, MPEG4
	/// or H264 throws.
	/// </summary>
	private List<Profile> FilterProfilesByFormatSupport(List<Profile> profiles)
	{
		List<Profile> supported = new List<Profile>();
		IEnumerable<Profile> withEncoder = profiles.Where(p => p.VideoEncoderConfiguration?.token != null);
		foreach (Profile profile in withEncoder)
		{
			VideoEncoderConfigurationOptions options = GetEncoderOptions(profile.token, profile.VideoEncoderConfiguration.token);
			switch (CurrentStreamParameters.StreamFormat)
			{
				case VideoStreamFormats.MJPEG:
					if (options?.JPEG?.ResolutionsAvailable != null)
					{
						supported.Add(profile);
					}
					break;
				case VideoStreamFormats.MPEG4:
					if (options?.MPEG4?.ResolutionsAvailable != null)
					{
						supported.Add(profile);
					}
					break;
				case VideoStreamFormats.H264:
					if (options?.H264?.ResolutionsAvailable != null)
					{
						supported.Add(profile);
					}
					break;
				default:
					throw new ArgumentOutOfRangeException(string.Format("{0} is not supported encoding by ONVIF", CurrentStreamParameters.StreamFormat));
			}
		}
		return supported;
	}

	/// <summary>
	/// Returns false whenever the camera's own resolution setting is used. Otherwise a missing
	/// resolution, or any width or height difference, counts as a needed change.
	/// </summary>
	private bool NeedsResolutionChange(VideoEncoderConfiguration encoder)
	{
		if (CurrentStreamParameters.IsUsingCamResolutionSetting)
		{
			return false;
		}
		return encoder.Resolution == null
			|| encoder.Resolution.Width != CurrentStreamParameters.VideoResolution.Width
			|| encoder.Resolution.Height != CurrentStreamParameters.VideoResolution.Height;
	}

	private void ApplyEncoderSettings(VideoEncoderConfiguration encoder, VideoEncoderConfigurationOptions options)
	{
		// An encoding different from the profile's current encoder counts as a change on its own,
		// since the encoding is overwritten with the requested format further down.
		bool changed = _profile.VideoEncoderConfiguration?.Encoding != encoder.Encoding;
		OnvifSubParameters exactParameters = CurrentStreamParameters.OnvifSubParameters;
		if (!CurrentStreamParameters.IsUsingCamResolutionSetting)
		{
			// Exact parameters set the resolution as given, without checking it against the
			// encoder options.
			if (exactParameters != null)
			{
				if (encoder.Resolution == null || encoder.Resolution.Width != exactParameters.Resolution.Wdith || encoder.Resolution.Height != exactParameters.Resolution.Height)
				{
					changed = true;
					encoder.Resolution = new VideoResolution { Width = exactParameters.Resolution.Wdith, Height = exactParameters.Resolution.Height };
				}
			}
			else if (NeedsResolutionChange(encoder))
			{
				changed = true;
				VideoResolution desired = new VideoResolution
				{
					Width = CurrentStreamParameters.VideoResolution.Width,
					Height = CurrentStreamParameters.VideoResolution.Height
				};
				// The list of choices comes from the options block matching the encoder's current
				// encoding.
				VideoResolution[] available;
				switch (encoder.Encoding)
				{
					case VideoEncoding.JPEG:
						available = options.JPEG.ResolutionsAvailable;
						break;
					case VideoEncoding.MPEG4:
						available = options.MPEG4.ResolutionsAvailable;
						break;
					case VideoEncoding.H264:
						available = options.H264.ResolutionsAvailable;
						break;
					default:
						throw new ArgumentOutOfRangeException(string.Format("{0} is not valid encoding for ONVIF", encoder.Encoding));
				}
				encoder.Resolution = FindNearestResolution(desired, available);
			}
		}
		if (!CurrentStreamParameters.IsUsingCamFrameRateSetting)
		{
			// A missing rate-control block is created so the frame-rate limit can be sent.
			VideoRateControl rateControl = encoder.RateControl ?? new VideoRateControl();
			int frameRate = CurrentStreamParameters.LiveFrameRate;
			if (rateControl.FrameRateLimit != frameRate)
			{
				changed = true;
				// Only exact parameters carry a frame-rate range; e.g. a requested 30 fps with
				// range 1..25 is sent as 25.
				if (exactParameters?.FrameRateRange != null)
				{
					if (frameRate > exactParameters.FrameRateRange.Max)
					{
						frameRate = exactParameters.FrameRateRange.Max;
					}
					else if (frameRate < exactParameters.FrameRateRange.Min)
					{
						frameRate = exactParameters.FrameRateRange.Min;
					}
				}
				rateControl.FrameRateLimit = frameRate;
				encoder.RateControl = rateControl;
			}
		}
		if (!CurrentStreamParameters.IsUsingCamCompressionSetting)
		{
			// options can be null when the encoder was chosen without querying them, so they are
			// fetched now. If that also fails, the quality is left untouched.
			if (options == null)
			{
				options = GetEncoderOptions(_profile.token, encoder.token);
				if (options == null)
				{
					Logger.Warning(string.Format("Failed to get options of the video encoder: {0}", encoder.token));
				}
			}
			if (options != null)
			{
				CompressionRange compressionRange = CurrentStreamParameters.CompressionRange;
				// The compression level is inverted into a quality: e.g. MaxValue 100 and level 30
				// give 70. RangeMapper2.ToTarget then maps that value from the compression range
				// onto the device's quality range.
				int quality = compressionRange.MaxValue - CurrentStreamParameters.CompressionLevel;
				IntRange qualityRange = options.QualityRange;
				// With no range reported, the mapping runs from 0 to 100.
				if (qualityRange == null)
				{
					qualityRange = new IntRange();
					qualityRange.Max = 100;
					qualityRange.Min = 0;
				}
				float targetQuality = (float)RangeMapper2.ToTarget(quality, compressionRange.MinValue, compressionRange.MaxValue, qualityRange.Min, qualityRange.Max);
				// Differences up to 1 are ignored, so rounding between the two ranges doesn't
				// force a device update.
				if (Math.Abs(encoder.Quality - targetQuality) > 1f)
				{
					changed = true;
					encoder.Quality = targetQuality;
				}
			}
		}
		// The encoding always ends up as the requested format, whatever the chosen configuration
		// reported.
		encoder.Encoding = FormatConverter.ConvertFormat(CurrentStreamParameters.StreamFormat);
		if (exactParameters != null)
		{
			// When both streams are configured, only the alternative stream sets a GOV length. A
			// GovRange with Max 0 counts as no range.
			if (!HasOtherSubParams || CurrentStreamParameters.StreamType == StreamTypes.AltStream)
			{
				if (!CurrentStreamParameters.IsUsingCamFrameRateSetting && exactParameters.GovRange != null && exactParameters.GovRange.Max != 0)
				{
					changed = true;
					// The live frame rate is clamped the same way as above before the GOV length
					// is derived from it.
					int frameRate = CurrentStreamParameters.LiveFrameRate;
					if (exactParameters.FrameRateRange != null)
					{
						if (frameRate > exactParameters.FrameRateRange.Max)
						{
							frameRate = exactParameters.FrameRateRange.Max;
						}
						else if (frameRate < exactParameters.FrameRateRange.Min)
						{
							frameRate = exactParameters.FrameRateRange.Min;
						}
					}
					// Only H264 and MPEG4 configurations get a GOV length, and the codec block is
					// created if it is missing.
					if (encoder.Encoding == VideoEncoding.H264)
					{
						if (encoder.H264 == null)
						{
							encoder.H264 = new H264Configuration();
						}
						encoder.H264.GovLength = RecalcGov(frameRate, exactParameters.GovRange);
					}
					else if (encoder.Encoding == VideoEncoding.MPEG4)
					{
						if (encoder.MPEG4 == null)
						{
							encoder.MPEG4 = new Mpeg4Configuration();
						}
						encoder.MPEG4.GovLength = RecalcGov(frameRate, exactParameters.GovRange);
					}
				}
			}
		}
		// A single SetVideoEncoderConfiguration call carries every change. Nothing is sent when no
		// setting differs, and a rejected update is only logged.
		if (changed && !TrySetEncoder(encoder))
		{
			Logger.Warning("Failed to apply video encoding settings");
		}
	}

	/// <summary>
	/// Searches the device's encoder configurations for one that can serve the current stream,
	/// skipping the encoder the other stream claimed. The options output holds the options last
	/// queried in the fallback loop, or null when the first pass already found a match.
	/// </summary>
	private VideoEncoderConfiguration FindSuitableEncoder(out VideoEncoderConfigurationOptions options)
	{
		options = null;
		VideoEncoderConfiguration result = null;
		VideoEncoderConfiguration[] encoders = GetVideoEncoders();
		if (encoders != null)
		{
			ConcurrentDictionary<StreamTypes, string> encoderTokens = GetAltProfileTokenCache();
			string otherToken = encoderTokens[OtherSubStreamParameters.StreamType];
			IEnumerable<VideoEncoderConfiguration> filtered;
			if (string.IsNullOrEmpty(otherToken))
			{
				filtered = encoders;
			}
			else
			{
				filtered = encoders.Where(c => c.token != otherToken);
			}
			List<VideoEncoderConfiguration> candidates = filtered.ToList();
			// On multi-channel servers, the first run of digits in the profile's current encoder
			// token (e.g. "2" from "VideoEncoder_2") moves tokens containing it to the front.
			// OrderBy keeps the original order within each group.
			if (ConParams.IsMultiChannelServer && _profile.VideoEncoderConfiguration != null)
			{
				string numberSuffix = Regex.Match(_profile.VideoEncoderConfiguration.token, "\\d+").ToString();
				if (!string.IsNullOrEmpty(numberSuffix))
				{
					candidates = candidates.OrderBy(c => !c.token.Contains(numberSuffix)).ToList();
				}
			}
			// The first pass sends no requests: it takes the first candidate whose reported
			// encoding already matches, and its resolution too unless the camera's resolution
			// setting is used.
			if (!CurrentStreamParameters.IsUsingCamResolutionSetting)
			{
				result = candidates.FirstOrDefault(MatchesRequestedFormatAndResolution);
			}
			else
			{
				result = candidates.FirstOrDefault(IsRequestedEncoding);
			}
			if (result == null)
			{
				if (_profile.VideoEncoderConfiguration != null)
				{
					// The fallback pass queries options for each candidate, starting with the
					// profile's current encoder. A candidate qualifies only if its options support
					// the requested format, and that encoding is then written onto it.
					candidates = candidates.OrderBy(c => c.token != _profile.VideoEncoderConfiguration.token).ToList();
				}
				foreach (VideoEncoderConfiguration candidate in candidates)
				{
					options = GetEncoderOptions(_profile.token, candidate.token);
					if (options == null)
					{
						Logger.Warning(string.Format("Failed to get options of the video encoder: {0}", candidate.token));
						continue;
					}
					VideoResolution[] resolutions;
					if (options.H264 != null && CurrentStreamParameters.StreamFormat == VideoStreamFormats.H264)
					{
						candidate.Encoding = VideoEncoding.H264;
						resolutions = options.H264.ResolutionsAvailable;
					}
					else if (options.JPEG != null && CurrentStreamParameters.StreamFormat == VideoStreamFormats.MJPEG)
					{
						candidate.Encoding = VideoEncoding.JPEG;
						resolutions = options.JPEG.ResolutionsAvailable;
					}
					else if (options.MPEG4 != null && CurrentStreamParameters.StreamFormat == VideoStreamFormats.MPEG4)
					{
						candidate.Encoding = VideoEncoding.MPEG4;
						resolutions = options.MPEG4.ResolutionsAvailable;
					}
					else
					{
						continue;
					}
					// With the camera's resolution setting, the first supporting candidate is
					// taken; otherwise the exact requested resolution must be listed.
					if (CurrentStreamParameters.IsUsingCamResolutionSetting)
					{
						result = candidate;
						break;
					}
					if (resolutions != null && resolutions.Any(r => r.Width == CurrentStreamParameters.VideoResolution.Width && r.Height == CurrentStreamParameters.VideoResolution.Height))
					{
						result = candidate;
						break;
					}
					// A lone candidate is accepted even without an exact resolution match;
					// ApplyEncoderSettings then picks the nearest listed resolution.
					if (candidates.Count == 1 && resolutions != null)
					{
						result = candidate;
					}
				}
			}
		}
		return result;
	}

	private void SetupVideoEncoder()
	{
		// A profile still lacking a video source, such as a custom one whose source attach failed,
		// gets another attach attempt here.
		if (_profile.VideoSourceConfiguration == null)
		{
			AddVideoSourceToProfile(_profile);
		}
		VideoEncoderConfiguration encoder;
		VideoEncoderConfigurationOptions options = null;
		OnvifSubParameters exactParameters = CurrentStreamParameters.OnvifSubParameters;
		// An encoder token given in exact parameters is used as given. The profile's encoder is
		// taken when the token matches; otherwise the token is looked up among all configurations,
		// and a missing list or token throws. This path leaves the encoder token cache untouched.
		if (!string.IsNullOrEmpty(exactParameters?.VideoEncoderToken))
		{
			if (_profile.VideoEncoderConfiguration == null || _profile.VideoEncoderConfiguration.token != exactParameters.VideoEncoderToken)
			{
				VideoEncoderConfiguration[] encoders = GetVideoEncoders();
				if (encoders == null)
				{
					throw new OnvifException("Failed to get list of video encoders");
				}
				encoder = encoders.FirstOrDefault(c => c.token == exactParameters.VideoEncoderToken);
				if (encoder == null)
				{
					throw new OnvifException(string.Format("Could not find video encoder configuration for given token: {0}", exactParameters.VideoEncoderToken));
				}
			}
			else
			{
				encoder = _profile.VideoEncoderConfiguration;
			}
		}
		else
		{
			// Clears the stream's own claim so that only the other stream's encoder is excluded
			// below.
			ConcurrentDictionary<StreamTypes, string> encoderTokens = GetAltProfileTokenCache();
			encoderTokens[CurrentStreamParameters.StreamType] = null;
			VideoEncoding? currentEncoding = _profile.VideoEncoderConfiguration?.Encoding;
			VideoEncoding requestedEncoding = FormatConverter.ConvertFormat(CurrentStreamParameters.StreamFormat);
			// The profile's current encoder is kept when it already has the requested encoding,
			// isn't claimed by the other stream and needs no resolution change. A needed change
			// triggers a search; if that finds nothing, the current encoder is kept with freshly
			// fetched options so the nearest resolution can be fitted.
			if (currentEncoding == requestedEncoding && _profile.VideoEncoderConfiguration?.token != encoderTokens[OtherSubStreamParameters.StreamType])
			{
				encoder = NeedsResolutionChange(_profile.VideoEncoderConfiguration) ? FindSuitableEncoder(out options) : _profile.VideoEncoderConfiguration;
				if (encoder == null)
				{
					encoder = _profile.VideoEncoderConfiguration;
					options = GetEncoderOptions(_profile.token, _profile.VideoEncoderConfiguration.token);
				}
			}
			else
			{
				encoder = FindSuitableEncoder(out options);
			}
			if (encoder == null)
			{
				throw new OnvifException(string.Format("Unable to find a suitable encoder for the given format {0}", CurrentStreamParameters.StreamFormat));
			}
			// Recording the encoder token makes the other stream's FindSuitableEncoder skip it.
			encoderTokens[CurrentStreamParameters.StreamType] = encoder.token;
		}
		ApplyEncoderSettings(encoder, options);
	}

	private void SetupAudio()
	{
		// Each audio failure below is only logged and leaves the profile without that part; it
		// does not fail the connection.
		if (!ConParams.IsSoundOn)
		{
			return;
		}
		if (string.IsNullOrEmpty(_profile.AudioSourceConfiguration?.SourceToken))
		{
			AudioSourceConfiguration[] sources;
			if (!TryGetAudioSources(out sources))
			{
				Logger.Warning("Failed to get audio source configs");
				return;
			}
			AudioSourceConfiguration source;
			// Configurations are grouped by SourceToken in sorted order, and the channel picks a
			// group: e.g. channel 2 with tokens A, A, B takes the configuration with token B.
			if (ConParams.IsMultiChannelServer)
			{
				int index = ConParams.ChannelNum - 1;
				List<IGrouping<string, AudioSourceConfiguration>> groups = sources
					.OrderBy(x => x.SourceToken)
					.GroupBy(x => x.SourceToken)
					.ToList();
				if (index >= groups.Count)
				{
					Logger.Warning("Can't match the audio configuration to the specified channel");
					return;
				}
				source = groups[index].First();
			}
			else
			{
				source = sources.First();
			}
			if (!TryAttachAudioSource(source))
			{
				Logger.Warning("Failed to set audio config");
				return;
			}
		}
		// An audio encoder already on the profile is kept; otherwise the first compatible one is
		// attached.
		if (_profile.AudioEncoderConfiguration != null)
		{
			return;
		}
		AudioEncoderConfiguration[] encoders = GetCompatibleAudioEncoders(_profile.token);
		if (encoders == null || encoders.Length == 0)
		{
			Logger.Warning(string.Format("Failed to select an audio encoder compatible with the profile: {0}", _profile.token));
			return;
		}
		AudioEncoderConfiguration encoder = encoders.First();
		if (!TryAttachAudioEncoder(encoder.token, _profile.token))
		{
			Logger.Warning("Failed to attach audio encoder");
		}
	}

	private void SetupProfile()
	{
		_profile = FindProfile();
		// The encoder and audio steps both read the _profile assigned just before them.
		SetupVideoEncoder();
		SetupAudio();
	}

	private Profile FindProfile()
	{
		// GetProfiles fills its list with Profile objects, so the cast holds.
		List<Profile> profiles = GetProfiles().Cast<Profile>().ToList();
		// Unless the camera's profile setting is used, a profile whose name equals the configured
		// one is taken directly, bypassing SelectProfile's exclusion of the other stream's
		// profile.
		if (!CurrentStreamParameters.IsUsingCamProfileSetting)
		{
			Profile named = profiles.Find(p => p.Name == CurrentStreamParameters.Profile);
			if (named != null)
			{
				ConcurrentDictionary<StreamTypes, string> profileTokens = GetProfileTokenCache();
				profileTokens[CurrentStreamParameters.StreamType] = named.token;
				return named;
			}
		}
		return SelectProfile(profiles);
	}

	private void RequestStreamPath(ConnectionType connectionType)
	{
		TransportProtocol protocol;
		if (!TransportByConnectionType.TryGetValue(connectionType, out protocol))
		{
			protocol = TransportProtocol.RTSP;
		}
		// Requests unicast RTP over the chosen transport.
		StreamSetup streamSetup = new StreamSetup
		{
			Stream = StreamType.RTPUnicast,
			Transport = new Transport { Protocol = protocol }
		};
		MediaUri mediaUri = null;
		bool success = RequestExecutor.ExecuteWithRetry(context =>
		{
			using (MediaClient client = context.CreateMediaClient())
			{
				mediaUri = client.GetStreamUri(streamSetup, _profile.token);
			}
		});
		if (!success || mediaUri == null)
		{
			throw new OnvifException(string.Format("Failed to get media path for the given profile: {0}", _profile.token));
		}
		string mediaPath = mediaUri.Uri.Substring("rtsp://".Length);
		StreamPath = AddressParser.GetAddressPart(mediaPath, AddressPart.MediaPath, mediaPath);
		string portText = AddressParser.GetAddressPart(mediaPath, AddressPart.Port, "");
		int port;
		Port = int.TryParse(portText, out port) ? port : 554;
		Logger.WriteDebug("mediaPath=" + mediaPath + " onvifStreamInfo.rtspMediaPath=" + StreamPath);
	}

	private bool TryGetVideoSources(out VideoSourceConfiguration[] sources)
	{
		VideoSourceConfiguration[] loaded = null;
		bool success = RequestExecutor.ExecuteWithRetry(context =>
		{
			using (MediaClient client = context.CreateMediaClient())
			{
				loaded = client.GetVideoSourceConfigurations();
				// An empty list throws inside the retried action, so it is never reported as a
				// successful result.
				if (loaded == null || loaded.Length == 0)
				{
					throw new OnvifException("Received an empty list of video sources");
				}
			}
		});
		if (success)
		{
			sources = loaded;
			return true;
		}
		sources = null;
		return false;
	}

	private VideoEncoderConfiguration[] GetVideoEncoders()
	{
		VideoEncoderConfiguration[] encoders = null;
		bool success = RequestExecutor.ExecuteWithRetry(context =>
		{
			using (MediaClient client = context.CreateMediaClient())
			{
				encoders = client.GetVideoEncoderConfigurations();
				if (encoders == null || encoders.Length == 0)
				{
					throw new OnvifException("Received an empty list of video encoder configurations");
				}
			}
		});
		if (!success)
		{
			return null;
		}
		return encoders;
	}

	private bool TryAttachEncoder(Profile profile, VideoEncoderConfiguration encoder)
	{
		return RequestExecutor.ExecuteWithRetry(context =>
		{
			using (MediaClient client = context.CreateMediaClient())
			{
				client.AddVideoEncoderConfiguration(profile.token, encoder.token);
			}
		});
	}

	private VideoEncoderConfigurationOptions GetEncoderOptions(string profileToken, string configToken)
	{
		VideoEncoderConfigurationOptions options = null;
		bool success = RequestExecutor.ExecuteWithRetry(context =>
		{
			using (MediaClient client = context.CreateMediaClient())
			{
				// The configuration token is passed first and the profile token second, the
				// reverse of this method's own parameter order.
				options = client.GetVideoEncoderConfigurationOptions(configToken, profileToken);
			}
		});
		if (!success)
		{
			return null;
		}
		return options;
	}

	private bool TrySetEncoder(VideoEncoderConfiguration encoder)
	{
		return RequestExecutor.ExecuteWithRetry(context =>
		{
			using (MediaClient client = context.CreateMediaClient())
			{
				client.SetVideoEncoderConfiguration(encoder, false);
			}
		});
	}

	private bool TryGetAudioSources(out AudioSourceConfiguration[] sources)
	{
		AudioSourceConfiguration[] loaded = null;
		bool success = RequestExecutor.ExecuteWithRetry(context =>
		{
			using (MediaClient client = context.CreateMediaClient())
			{
				loaded = client.GetAudioSourceConfigurations();
				if (loaded == null || loaded.Length == 0)
				{
					throw new OnvifException("Received an empty list of audio sources");
				}
			}
		});
		if (success)
		{
			sources = loaded;
			return true;
		}
		sources = null;
		return false;
	}

	private AudioEncoderConfiguration[] GetCompatibleAudioEncoders(string profileToken)
	{
		AudioEncoderConfiguration[] encoders = null;
		// The retry result is ignored; a failed request leaves the result null, which SetupAudio
		// handles like an empty list.
		RequestExecutor.ExecuteWithRetry(context =>
		{
			using (MediaClient client = context.CreateMediaClient())
			{
				encoders = client.GetCompatibleAudioEncoderConfigurations(profileToken);
			}
		});
		return encoders;
	}

	private bool TryAttachAudioSource(AudioSourceConfiguration source)
	{
		return RequestExecutor.ExecuteWithRetry(context =>
		{
			using (MediaClient client = context.CreateMediaClient())
			{
				client.AddAudioSourceConfiguration(_profile.token, source.token);
			}
		});
	}

	private bool TryAttachAudioEncoder(string encoderToken, string profileToken)
	{
		return RequestExecutor.ExecuteWithRetry(context =>
		{
			using (MediaClient client = context.CreateMediaClient())
			{
				client.AddAudioEncoderConfiguration(profileToken, encoderToken);
			}
		});
	}

	private bool HasRequestedEncoding(Profile profile)
	{
		// A profile without an encoder configuration yields null and so never matches.
		VideoEncoding? encoding = profile.VideoEncoderConfiguration?.Encoding;
		return encoding == FormatConverter.ConvertFormat(CurrentStreamParameters.StreamFormat);
	}

	private bool IsRequestedEncoding(VideoEncoderConfiguration encoder)
	{
		return encoder.Encoding == FormatConverter.ConvertFormat(CurrentStreamParameters.StreamFormat);
	}

	private bool MatchesRequestedFormatAndResolution(VideoEncoderConfiguration encoder)
	{
		if (encoder.Encoding == FormatConverter.ConvertFormat(CurrentStreamParameters.StreamFormat))
		{
			// A missing resolution yields a null width and fails the match.
			int? width = encoder.Resolution?.Width;
			if (width == CurrentStreamParameters.VideoResolution.Width)
			{
				int? height = encoder.Resolution?.Height;
				return height == CurrentStreamParameters.VideoResolution.Height;
			}
		}
		return false;
	}
}
