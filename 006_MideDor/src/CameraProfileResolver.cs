/*
 * Builds the RTSP media path for one camera stream from the camera's list of video profiles.
 * GetProfilePath keeps only the profiles whose format equals the requested stream format.
 * SelectProfileNumber then picks one, either by the configured profile name or, when the camera's
 * own profile setting is in use, by resolution. The chosen number goes into the path template.
 * When the list is empty, no format matches or no name matches, the path falls back to profile 1
 * for the main stream and profile 2 for any other stream type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Util;

class CameraProfileResolver
{
	#region Private Data Members
	private readonly SubStreamParameters _subParams;

	/// <summary>
	/// The {0} slot takes the profile number, so profile 3 gives "/profile3/media.smp".
	/// </summary>
	private static readonly string RTSP_URL_LIVE_TEMPLATE = "/profile{0}/media.smp";
	#endregion


	#region Constructor
	public CameraProfileResolver(SubStreamParameters subParams)
	{
		_subParams = subParams;
	}
	#endregion


	#region GetProfilePath
	public string GetProfilePath(List<VideoProfile2> availableProfiles)
	{
		if (availableProfiles.Count == 0)
		{
			Logger.LogError("Hanwha WiseNet: Failed to get the list of video profiles", "{C649D676-7B9A-4981-9E82-4B87B3424CBC}");

			return GetDefaultUrl();
		}

		// Profiles whose format the parser could not read are marked Unknown, so they match only
		// an Unknown requested format.
		List<VideoProfile2> filteredProfiles = availableProfiles.Where(StreamFormatEquals).ToList();

		if (filteredProfiles.Count == 0)
		{
			Logger.LogError(string.Format("Hanwha WiseNet: Camera does not contain profile with video format {0}",
											_subParams.StreamFormat), "{4AB1B44D-B39B-44DB-B770-E03504B67B3A}");

			return GetDefaultUrl();
		}

		int profileNumber = SelectProfileNumber(filteredProfiles);

		return string.Format(RTSP_URL_LIVE_TEMPLATE, profileNumber);
	}

	#endregion


	#region SelectProfileNumber
	public int SelectProfileNumber(List<VideoProfile2> filteredProfiles)
	{
		VideoProfile2 profile;

		// Name lookup takes the first profile with an exactly equal name, so duplicate names
		// resolve to the earliest in the camera's list.
		if (_subParams.IsUsingCamProfileSetting == false)
		{
			profile = filteredProfiles.FirstOrDefault(ProfileNameEquals);

			if (profile == null)
				return GetDefaultProfileNumber();
		}
		else
		{
			// This sorts tallest first, with width breaking ties. For 1920x1080, 1280x720 and
			// 640x480, the main stream gets 1920x1080 and any other stream gets 640x480. Indexing
			// assumes a non-empty list, which GetProfilePath guarantees by returning earlier on an
			// empty filter.
			List<VideoProfile2> ordered = filteredProfiles.OrderByDescending(p => p.Resolution.Height)
														.ThenByDescending(p => p.Resolution.Width).ToList();

			profile = _subParams.StreamType == StreamTypes.MainStream 
				? ordered[0] 
				: ordered[ordered.Count - 1];
		}

		return profile.Number;
	}
	#endregion
	#region GetDefaultUrl
	private string GetDefaultUrl()
	{
		return string.Format(RTSP_URL_LIVE_TEMPLATE, GetDefaultProfileNumber());
	}
	#endregion

	#region GetDefaultProfileNumber
	private int GetDefaultProfileNumber()
	{
		// This fallback assumes the camera's profile 1 serves the main stream and profile 2 the
		// others.
		return _subParams.StreamType == StreamTypes.MainStream ? 1 : 2;
	}
	#endregion
	#region StreamFormatEquals
	bool StreamFormatEquals(VideoProfile2 p)
	{
		return p.VideoStreamFormat.Equals(_subParams.StreamFormat);
	}
	#endregion
	#region ProfileNameEquals
	bool ProfileNameEquals(VideoProfile2 p)
	{
		return p.Name.Equals(_subParams.Profile);
	}
	#endregion
}
