/*
 * Builds an RTSP PLAY request for an archive interval on an HTTP-tunnelled client. The constructor
 * keeps the start, end and scale text and can override the User-Agent. BuildPlayRequest writes a
 * clock Range and a Scale header, adds an Authorization header for the configured scheme, and
 * returns the whole text base64-encoded.
 */
using System;
using System.Globalization;

using Basic.Protocols.RtspRtp.Rtsp;

public class PlayRequest : RtspHttpTunnelClient, IPlaybackRequest
{
	readonly DateTime _startTime;
	readonly DateTime _endTime;
	readonly string _scale;

	public double Scale
	{
		// The scale text is parsed with the invariant culture, so "1.000" reads as 1 in any
		// locale; non-numeric text makes double.Parse throw.
		get { return double.Parse(_scale, CultureInfo.InvariantCulture); }
	}

	public PlayRequest(RtspStreamSettings settings, DateTime startTime, DateTime endTime, string scale = "1.000", string userAgent = null)
		: base(settings)
	{
		_startTime = startTime;
		_endTime = endTime;
		_scale = scale;

		if (userAgent != null)
		{
			StreamInfo.ServerName = userAgent;
		}
	}

	protected override string BuildPlayRequest()
	{
		// CSeq takes ChannelCount and then increments it, so each request built gets the next
		// number.
		string res = String.Format
			(
			 "PLAY rtsp://{0}{1} RTSP/1.0\r\nCSeq:{2}\r\nUser-Agent:{3}\r\nRange: clock={5:yyyyMMddTHHmmss.ffffZ}-{6:yyyyMMddTHHmmss.ffffZ}\r\nSession:{4}\r\nScale:{7}\r\n"
			 , Host
			 , StreamInfo.VideoCodecLine
			 , StreamInfo.ChannelCount++
			 , StreamInfo.ServerName
			 , StreamInfo.SessionId
			 , _startTime
			 , _endTime
			 , _scale
			);

		if (AuthType != AuthenticationType.None)
		{
			string authorization = "";
			DigestChallenge challenge = StreamInfo.Challenge;
			if (AuthType == AuthenticationType.Basic)
			{
				authorization = "Basic " + AuthenticationHelper.ComputeBasicAuthToken(Login, Password);
			}
			else if (AuthType == AuthenticationType.DigestNoneQop)
			{
				authorization = "Digest " + AuthenticationHelper.BuildDigestAuthorization
					(
					 Login
					 , Password
					 , challenge.Realm
					 , challenge.Nonce
					 , "PLAY"
					 , challenge.UserName
					 , ""
					);
			}
			else if (AuthType == AuthenticationType.DigestAuthQop)
			{
				// The nonce count rises before it is used, so each qop request carries a new
				// count.
				++challenge.NonceCount;
				authorization = "Digest " + AuthenticationHelper.BuildDigestAuthorizationWithQop
					(
					 Login
					 , Password
					 , challenge.Realm
					 , challenge.Nonce
					 , challenge.NonceCount
					 , challenge.ClientNonce
					 , challenge.Qop
					 , "PLAY"
					 , challenge.UserName
					 , ""
					);
			}

			res += string.Format("Authorization: {0}\r\n", authorization);
		}

		// The empty line ends the header block.
		res += "\r\n";

		return BitConverterHelper.ToBase64Ascii(res);
	}
}
