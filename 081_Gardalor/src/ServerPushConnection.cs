/*
 * Parses request text into small immutable message objects, each with a static Parse that returns
 * null unless every required part matches. URL, cookie and CSeq extraction rely on RequestFactory
 * patterns and helpers, and RtspMessage adds CSeq and Session parsing for the kinds derived from
 * it. Several messages also build their reply object from the parsed fields, and those replies
 * carry the request's CSeq.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

class RtspPlayMessage : RtspMessage
{
	public readonly string Url;

	public RtspPlayMessage(string url, int cseq)
		: base(cseq)
	{
		Url = url;
	}

	/// <summary>
	/// The reply echoes this request's CSeq along with the caller's path and tracks.
	/// </summary>
	public DescribeResponse CreateResponse(string parsedPath, IEnumerable<TrackDescription> tracks)
	{
		return new DescribeResponse(parsedPath, CSeq, tracks);
	}

	public static RtspPlayMessage Parse(string s)
	{
		string path;
		// The URL is matched with DescribePattern, and a missing URL or CSeq yields null.
		if(!RequestFactory.TryGetUrl(RequestFactory.DescribePattern, s, out path))
			return null;

		int cseq;
		if(!RtspMessage.TryParseCSeq(s, out cseq))
			return null;

		return new RtspPlayMessage(path, cseq);
	}
}

class HttpTunnelGetMessage : RequestFactory
{
	public readonly string Url;
	public readonly string Description;

	/// <summary>
	/// Description holds the session cookie taken by Parse.
	/// </summary>
	public HttpTunnelGetMessage(string url, string description)
	{
		Url = url;
		Description = description;
	}

	public HttpTunnelResponse CreateResponse()
	{
		return new HttpTunnelResponse();
	}

	public static HttpTunnelGetMessage Parse(string s)
	{
		string path;
		if(!RequestFactory.TryGetUrl(RequestFactory.HttpGetPattern, s, out path))
			return null;

		string cookie;
		// A request without a session cookie is rejected even if its URL matched.
		if(!RequestFactory.TryGetSessionCookie(s, out cookie))
			return null;

		return new HttpTunnelGetMessage(path, cookie);
	}
}

class RtspDescribeMessage : RequestFactory
{
	public readonly string Url;
	public readonly string Description;
	/// <summary>
	/// Null when the POST text has no base64 part.
	/// </summary>
	public readonly string Base64Data;

	private RtspDescribeMessage(string url, string description, string base64Data)
	{
		Url = url;
		Description = description;
		Base64Data = base64Data;
	}

	public static RtspDescribeMessage Parse(string s)
	{
		string path, content;
		if(!ParseBase64(s, out path, out content))
			return null;

		string cookie;
		if(!RequestFactory.TryGetSessionCookie(s, out cookie))
			return null;

		return new RtspDescribeMessage(path, cookie, content);
	}

	/// <summary>
	/// Returns true once the POST URL matches. The base64 part is optional, so a match without one
	/// yields the path and null content.
	/// </summary>
	private static bool ParseBase64(string s, out string path, out string content)
	{
		path = string.Empty;
		content = null;

		var match = RequestFactory.HttpPostPattern.Match(s);
		if(!match.Success)
			return false;

		path = match.Groups["url"].Value;

		match = RequestFactory.HttpPostBase64Pattern.Match(s);
		if(match.Success)
			content = match.Groups["base64"].Value;

		return true;
	}
}

abstract class RtspMessage : RequestFactory
{
	public readonly int CSeq;

	protected RtspMessage(int cseq)
	{
		CSeq = cseq;
	}

	protected static bool TryParseCSeq(string s, out int cseq)
	{
		// Left at 0 when parsing fails.
		cseq = 0;

		var match = RequestFactory.CSeqPattern.Match(s);
		if(!match.Success)
			return false;

		// Parsing can still fail after a regex match if the digits overflow int.
		if(!int.TryParse(match.Groups["CSeq"].Value, out cseq))
			return false;

		return true;
	}

	protected static bool TryParseSession(string s, out int session)
	{
		session = 0;

		// The pattern is case-sensitive and allows spaces around the colon: "Session : 42" gives
		// 42, while "Session: 12345678901" matches but fails the int parse and returns false.
		var match = SessionPattern.Match(s);
		if(!match.Success)
			return false;

		return int.TryParse(match.Groups["Session"].Value, out session);
	}

	private static readonly Regex SessionPattern = new Regex(@".*Session\s*:\s*(?<Session>\d+)\s*");
}

class RtspTeardownMessage : RtspMessage
{
	public readonly string Url;

	public RtspTeardownMessage(string url, int cseq)
		: base(cseq)
	{
		Url = url;
	}

	/// <summary>
	/// Replies with an OptionsResponse carrying this request's CSeq and false as its second
	/// argument.
	/// </summary>
	public OptionsResponse CreateResponse()
	{
		return new OptionsResponse(CSeq, false);
	}

	public static RtspTeardownMessage Parse(string s)
	{
		string path;
		// The URL is taken with OptionsPattern, and then a CSeq is required.
		if(!RequestFactory.TryGetUrl(RequestFactory.OptionsPattern, s, out path))
			return null;

		int cseq;
		if(!RtspMessage.TryParseCSeq(s, out cseq))
			return null;

		return new RtspTeardownMessage(path, cseq);
	}
}

class RtspPlaySessionMessage : RtspMessage
{
	public readonly string Url;
	public readonly int Session;

	public RtspPlaySessionMessage(string url, int cseq, int session)
		: base(cseq)
	{
		Url = url;
		Session = session;
	}

	public PlayResponse CreateResponse(IEnumerable<PlayResponse.RtpInfoEntry> rtpInfos)
	{
		// The reply takes the URL, CSeq and session from the request, the caller's RTP info
		// entries, and null for its last argument.
		return new PlayResponse(Url, CSeq, Session, rtpInfos, null);
	}

	public static RtspPlaySessionMessage Parse(string s)
	{
		string path;
		if(!RequestFactory.TryGetUrl(RequestFactory.PlayPattern, s, out path))
			return null;

		int cseq;
		if(!RtspMessage.TryParseCSeq(s, out cseq))
			return null;

		int session;
		// A request without a numeric Session header yields null, unlike RtspPlayMessage, which
		// needs only a URL and a CSeq.
		if(!RtspMessage.TryParseSession(s, out session))
			return null;

		return new RtspPlaySessionMessage(path, cseq, session);
	}
}
