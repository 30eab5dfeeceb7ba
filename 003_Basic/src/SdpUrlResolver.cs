/*
 * Works out the control URL of an RTSP stream from a DESCRIBE response. The base is Content-Base,
 * else an absolute Content-Location, else the given sdpUrl. The control part is the session-level
 * a=control, else Content-Location. An absolute control part is used as it is, a relative one is
 * joined to the base, and with neither the base itself is returned.
 */
using System.Text.RegularExpressions;

internal static class SdpUrlResolver
{
	/// <summary>
	/// Matches an a=control line after the v= line, passing only lines whose first character isn't
	/// 'm', so only control given before the first media section counts; a leading slash is
	/// dropped.
	/// </summary>
	private static readonly Regex _TrackControlPattern
		= new Regex(@"v\s*=\s*\d+\s*\r\n([^m]\s*=.+\r\n)*a\s*=\s*control\s*:\s*/?(?<controlUrl>[\w-\._~:/%?#\[\]@!\$&'()\+,;=]+)",
			RegexOptions.IgnoreCase);

	private static readonly Regex _ContentBasePattern
		= new Regex(@"Content-Base:\s+(?<contentBaseUrl>[\w-\._~:/%?#\[\]@!\$&'()\+,;=]+)",
			RegexOptions.IgnoreCase);

	private static readonly Regex _ContentLocationPattern
		= new Regex(@"Content-Location:\s+(?<contentLocationUrl>[\w-\._~:/%?#\[\]@!\$&'()\+,;=]+)",
			RegexOptions.IgnoreCase);

	public static string ResolveBaseUrl(string describeResponse, string sdpUrl)
	{
		string baseUrl;
		if (!TryGetBaseUrl(describeResponse, out baseUrl))
		{
			baseUrl = sdpUrl;
		}

		string controlUrl;
		if (!TryGetControlUrl(describeResponse, out controlUrl)
		    && !TryGetContentLocationUrl(describeResponse, out controlUrl))
		{
			return baseUrl;
		}

		return ResolveUrl(controlUrl, baseUrl);
	}

	private static bool TryGetBaseUrl(string describeResponse, out string foundedBaseUrl)
	{
		foundedBaseUrl = null;

		Match contentBaseMatch = _ContentBasePattern.Match(describeResponse);
		if (contentBaseMatch.Success)
		{
			foundedBaseUrl = contentBaseMatch.Groups["contentBaseUrl"].Value;
			return true;
		}

		Match contentLocationMatch = _ContentLocationPattern.Match(describeResponse);
		if (!contentLocationMatch.Success)
		{
			return false;
		}

		string contentLocationUrl = contentLocationMatch.Groups["contentLocationUrl"].Value;
		// A relative Content-Location cannot serve as the base, so the caller falls back to
		// sdpUrl.
		if (!AddressParser.IsAbsoluteUrl(contentLocationUrl))
		{
			return false;
		}

		foundedBaseUrl = contentLocationUrl;
		return true;
	}

	private static bool TryGetControlUrl(string describeResponse, out string foundedControlUrl)
	{
		foundedControlUrl = null;

		Match trackControlMatch = _TrackControlPattern.Match(describeResponse);
		if (!trackControlMatch.Success)
		{
			return false;
		}
		foundedControlUrl = trackControlMatch.Groups["controlUrl"].Value;
		return true;
	}

	private static bool TryGetContentLocationUrl(string describeResponse, out string foundedContentLocationUrl)
	{
		foundedContentLocationUrl = null;

		Match contentLocationMatch = _ContentLocationPattern.Match(describeResponse);
		if (!contentLocationMatch.Success)
		{
			return false;
		}
		foundedContentLocationUrl = contentLocationMatch.Groups["contentLocationUrl"].Value;
		return true;
	}

	private static string ResolveUrl(string url, string baseUrl)
	{
		if (AddressParser.IsAbsoluteUrl(url))
		{
			return url;
		}
		return AddressParser.CombineUrl(baseUrl, url);
	}
}
