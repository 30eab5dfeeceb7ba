/*
 * Reads RTSP connection details from camera HTTP endpoints: the live-stream media path for the
 * configured stream type, the RTSP port, and the audio-in codec mapped to an output codec.
 * Responses are scraped with regexes rather than parsed. Missing values fall back to defaults, a
 * /media/videoN path or port 554, except for the codec lookup, which throws.
 */
using System;
using Basic.Device.MediaStreaming.Codecs;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.Frames.Sound;

public class RtspUrlResolver
{
	const string NetworkPortUrl = "/LAPI/V1.0/NetWork/Port";
	static readonly CgiCommandExecutor2 _cgiExecutor = new CgiCommandExecutor2();

	private readonly Gardalor.RealTimeFrameProviding.ConnectionParameters _conParams;
	private readonly Gardalor.RealTimeFrameProviding.SubStreamParameters _subParams;

	/// <summary>
	/// The group captures the path after a numeric host and port made of digits, dots, colons or
	/// commas, such as /media/video1; a host containing letters does not match.
	/// </summary>
	private readonly System.Text.RegularExpressions.Regex _mediaPathRegex = new System.Text.RegularExpressions.Regex
	(
		@"""Data"": ""rtsp://[\d,\.,:]*(?<mediapath>[^""]*)""",
		System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline
		| System.Text.RegularExpressions.RegexOptions.CultureInvariant
	);

	public RtspUrlResolver(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
	{
		this._conParams = conParams;
		this._subParams = subParams;
	}

	public string GetMediaPath()
	{
		// The request path uses ApplyStreamOffset(0), while the fallback path below uses
		// ApplyStreamOffset(1).
		var streamType = this._subParams.StreamType.ApplyStreamOffset(0).ToString();
		try
		{
			var rel = "/LAPI/V1.0/Channel/0/Media/LivingStream/" + streamType;
			var resp = CgiRequestExecutor.ExecuteGetRequest(_cgiExecutor, this._conParams, rel);
			var match = this._mediaPathRegex.Match(resp);
			if (match.Success)
			{
				var res = match.Groups["mediapath"].Value;
				return res;
			}
		}
		catch (Exception ex)
		{
			Logger.Error(ex, "Error changing the additional video stream settings on the camera");
		}

		// Reached when the regex finds nothing or the request throws.
		var stIndex = this._subParams.StreamType.ApplyStreamOffset(1);
		return string.Format("/media/video{0}", stIndex);
	}

	public int GetRtspPort()
	{
		var webPage = CgiRequestExecutor.ExecuteGetRequest(_cgiExecutor, this._conParams, NetworkPortUrl);

		if (webPage == null)
		{
			return 554;
		}

		// The lookbehind allows whitespace on either side of the colon; without a match the
		// default port is returned.
		var m = System.Text.RegularExpressions.Regex.Match(webPage, @"(?<=RtspPort""\s*:\s*)\d+");
		if (m.Success)
		{
			return int.Parse(m.Value);
		}
		else
		{
			return 554;
		}
	}

	public static OutputSoundCodec GetOutputSoundCodec(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams)
	{
		// Uses a new executor built with false instead of the shared static one.
		var webPage = CgiRequestExecutor.ExecuteGetRequest(new CgiCommandExecutor2(false), conParams, "/LAPI/V1.0/Channel/0/Media/AudioIn");
		// A null response becomes an empty string, so it fails the match and the method throws
		// UnsupportedCodecException.
		var m = System.Text.RegularExpressions.Regex.Match(webPage ?? string.Empty, @"(?<=AudioEncformat""\s*:\s*)\d+");
		if (m.Success)
		{
			// Codes 1 and 5 map to G711A, 2 to G711U and 3 to IMA with RightToLeft bit order; any
			// other code falls through to the exception.
			switch (m.Value)
			{
				case "1":
				case "5":
					return new G711AOutputSoundCodec(1200);
				case "2":
					return new G711UOutputSoundCodec(1200);
				case "3":
					return new IMAOutputSoundCodec(1200, GBitOrder.RightToLeft);
			}
		}

		throw new UnsupportedCodecException("Audio codec is not supported");
	}
}
