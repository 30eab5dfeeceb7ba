/*
 * Configures the camera's main or secondary video stream from the sub-stream parameters by reading
 * its capability XML and current encode settings over HTTP and writing new values back.
 * ConfigureVideoStreams drives the sequence: capabilities, current pairs, selection, an optional
 * capture-mode change for the main stream, and then one encode post covering both streams. That
 * post is retried once with a lower secondary frame rate if the capture mode was changed first.
 * The compiled regexes scrape numbers from the JSON and XML text instead of parsing it. All
 * instances share one static command executor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

public class CameraVideoConfigurator
{
	/// <summary>
	/// Secondary frame rate used in ConfigureVideoStreams' single retry, after a capture-mode
	/// change whose first encode post did not report success.
	/// </summary>
	private const int FallbackSecondaryFrameRate = 12;
	const string VideoInModeUrl = "/LAPI/V1.0/Channel/0/Media/VideoInMode";
	/// <summary>
	/// Doubled braces are string.Format escapes, and the placeholders are width, height and frame
	/// rate; 1920, 1080, 25 yields Json={ "Resolution": { "Width": 1920, "Height": 1080 },
	/// "FrameRate": 25 }.
	/// </summary>
	const string VideoInModeDataFormat = "Json={{ \"Resolution\": {{ \"Width\": {0}, \"Height\": {1} }}, \"FrameRate\": {2} }}";
	const string VideoEncodeUrl = "/LAPI/V1.0/Channel/0/Media/VideoEncode";
	/// <summary>
	/// Placeholders 0–2 fill stream 0 and 3–5 fill stream 1, while bitrates and the other fields
	/// are fixed; stream 2 is always posted disabled at 352x288, so every write resets it.
	/// </summary>
	const string VideoEncodeDataFormat = @"Json={{""StreamNum"":3,""VideoEncoderCfg"":[{{""StreamID"":0,""VideoStreamCfg"":{{""IsEnable"":1,""EncodeFmt"":6,""Resolution"":{{""Width"":{0},""Height"":{1}}},""BitRate"":5120,""FrameRate"":{2},""GopType"":0,""IInterval"":60,""Quality"":5,""EncMode"":1,""SmoothValue"":5}}}},{{""StreamID"":1,""VideoStreamCfg"":{{""IsEnable"":1,""EncodeFmt"":6,""Resolution"":{{""Width"":{3},""Height"":{4}}},""BitRate"":2048,""FrameRate"":{5},""GopType"":0,""IInterval"":50,""Quality"":5,""EncMode"":1,""SmoothValue"":5}}}},{{""StreamID"":2,""VideoStreamCfg"":{{""IsEnable"":0,""EncodeFmt"":6,""Resolution"":{{""Width"":352,""Height"":288}},""BitRate"":512,""FrameRate"":15,""GopType"":0,""IInterval"":50,""Quality"":5,""EncMode"":1,""SmoothValue"":5}}}}]}}";

	readonly Gardalor.RealTimeFrameProviding.ConnectionParameters _conParams;
	readonly Gardalor.RealTimeFrameProviding.SubStreamParameters _subParams;
	static readonly CgiCommandExecutor2 _cgiExecutor = new CgiCommandExecutor2();

	public CameraVideoConfigurator(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
	{
		this._conParams = conParams;
		this._subParams = subParams;
	}

	public void ConfigureVideoStreams()
	{
		ResolutionFrameRate selectedFormat;
		Gardalor.IpDevices.Util.Resolution targetSize;
		var xDoc = this.GetDeviceCapabilities();
		var availablePrimaryResFpsPairs = this.GetPrimaryResolutions(xDoc);

		var resFpsPairs = this.GetCurrentEncodeSettings();
		// GetCurrentEncodeSettings returns exactly two pairs, primary then secondary; the stream
		// not being configured keeps its current values so the combined post leaves it unchanged.
		var curPrimaryResFpsPair = resFpsPairs[0];
		var curSecondaryResFpsPair = resFpsPairs[1];
		// StreamType Unknown is treated as the main stream, and any other value configures the
		// secondary stream.
		if (this._subParams.StreamType == Gardalor.StreamTypes.Unknown)
		{
			selectedFormat = this.SelectResolutionFrameRate(availablePrimaryResFpsPairs, curPrimaryResFpsPair);
			curPrimaryResFpsPair = selectedFormat;
		}
		else
		{
			// Secondary entries carry frame rate 0, which is harmless because
			// SelectResolutionFrameRate takes only the resolution from list entries.
			var availableSecondaryResFpsPairs = this.GetSecondaryResolutions(xDoc);
			selectedFormat = this.SelectResolutionFrameRate(availableSecondaryResFpsPairs, curSecondaryResFpsPair);
			curSecondaryResFpsPair = selectedFormat;
		}

		var isResolutionChanged = false;
		if (this._subParams.StreamType == Gardalor.StreamTypes.Unknown)
		{
			//Disable Ultra HD real time trying to access 3840 x 2160
			var voutInMode = this.GetVideoInMode();
			var camRes = voutInMode.videoSize;
			targetSize = selectedFormat.videoSize;
			// The frame-rate test also forces a capture-mode change when the selected rate is at
			// least the current one: with capture at 1920x1080@25 and selection 1920x1080@25, the
			// result is true.
			isResolutionChanged = (targetSize.Width != camRes.Width)
			                      || (targetSize.Height != camRes.Height)
			                      || (selectedFormat.frameRate >= voutInMode.frameRate);

			if (isResolutionChanged)
			{
				// Candidate capture modes must be at least as wide as the target and offer at
				// least the selected frame rate; the chosen entry's own frame rate is what
				// SetVideoInMode posts.
				var v = availablePrimaryResFpsPairs.Where
				(
					r =>
					(r.videoSize.Width >= targetSize.Width)
					&& (r.frameRate >= selectedFormat.frameRate)
				).ToList();

				var mostSuitRes = FindClosestResolution(v, targetSize);
				this.SetVideoInMode(mostSuitRes);
			}
		}

		// Both streams go in one request; a failure returns false instead of throwing, so the
		// retry below can run.
		var succeed = this.TrySetVideoEncode(curPrimaryResFpsPair, curSecondaryResFpsPair);
		if (isResolutionChanged && !succeed)
		{
			// Only the secondary rate is lowered, and the primary pair is resent unchanged.
			curSecondaryResFpsPair.frameRate = FallbackSecondaryFrameRate;
			//Some cameras return 25 in VideoInMode, but not support this FPS in other situations.
			TrySetVideoEncode(curPrimaryResFpsPair, curSecondaryResFpsPair);
		}
	}

	/// <summary>
	/// Starts from the camera's current pair and overrides resolution, frame rate or both per the
	/// two flags. For example, current 1280x720@30, resolution flag false, requested 1920x1080, and
	/// a list holding 1920x1080 and 2560x1440 give 1920x1080@30.
	/// </summary>
	ResolutionFrameRate SelectResolutionFrameRate(List<ResolutionFrameRate> availablePairs, ResolutionFrameRate defaultPair)
	{
		var res = defaultPair.videoSize;
		var frameRate = defaultPair.frameRate;
		if (!this._subParams.IsUsingCamResolutionSetting)
		{
			var mostSuitRes = FindClosestResolution(availablePairs, this._subParams.VideoResolution);
			res = mostSuitRes.videoSize;
		}
		if (!this._subParams.IsUsingCamFrameRateSetting)
		{
			frameRate = this._subParams.LiveFrameRate;
		}
		var res2 = new ResolutionFrameRate(res, frameRate);
		return res2;
	}

	XDocument GetDeviceCapabilities()
	{
		const string relUrl = "/device_cap.xml";

		var s = CameraHttpClient2.ExecuteGetRequest(_cgiExecutor, this._conParams, relUrl);
		var res = XDocument.Parse(s);
		// XDocument.Parse already throws on malformed text; this covers a parsed document without
		// a root.
		if (res.Root == null)
		{
			throw new Basic.Exceptions.ParsingException("Cannot get camera's capabilities");
		}

		return res;
	}

	List<ResolutionFrameRate> GetPrimaryResolutions(XDocument xDoc)
	{
		var res = new List<ResolutionFrameRate>();
		var defaultNs = xDoc.Root.GetDefaultNamespace();
		// The lookup uses the root's default namespace. First() throws if there is no VinMode
		// element. Its text is a list such as 1920*1080*30, parsed into 1920, 1080, 30.
		var elStr = xDoc.Root.Descendants(defaultNs + "VinMode").First().Value;

		var matches = ResolutionListRegex.Matches(elStr);
		foreach (System.Text.RegularExpressions.Match m in matches)
		{
			// Every VinMode entry needs the frame-rate part, because int.Parse of an empty fps
			// group throws FormatException.
			var width = int.Parse(m.Groups["width"].Value);
			var height = int.Parse(m.Groups["height"].Value);
			var fps = int.Parse(m.Groups["fps"].Value);
			var val = new ResolutionFrameRate(width, height, fps);
			res.Add(val);
		}

		return res;
	}

	List<ResolutionFrameRate> GetSecondaryResolutions(XDocument xDoc)
	{
		var res = new List<ResolutionFrameRate>();
		var ns = xDoc.Root.GetDefaultNamespace();
		//Some ABxx cameras support only 855x480 resolution for second stream
		//Other cameras have <Resolution1>
		var elements = xDoc.Root.Descendants(ns + "Resolution1").ToList();
		if (elements.Count == 0)
		{
			elements = xDoc.Root.Descendants(ns + "Resolution").ToList();
		}
		var elStr = elements.First().Value;

		var matches = ResolutionListRegex.Matches(elStr);
		foreach (System.Text.RegularExpressions.Match m in matches)
		{
			var width = int.Parse(m.Groups["width"].Value);
			var height = int.Parse(m.Groups["height"].Value);
			var fps = 0;
			var val = new ResolutionFrameRate(width, height, fps);
			res.Add(val);
		}
		return res;
	}

	ResolutionFrameRate[] GetCurrentEncodeSettings()
	{
		var res = new ResolutionFrameRate[2];
		var resp = CameraHttpClient2.ExecuteGetRequest(_cgiExecutor, this._conParams, VideoEncodeUrl);
		// Each match yields one stream's Width, Height and FrameRate in document order. The loop
		// takes the first two as primary and secondary, and fewer than two matches makes
		// matches[i] throw.
		var matches = EncodeSettingsRegex.Matches(resp);

		for (var i = 0; i < 2; i++)
		{
			var curMatch = matches[i];
			var width = int.Parse(curMatch.Groups["width"].Value);
			var height = int.Parse(curMatch.Groups["height"].Value);
			var fps = int.Parse(curMatch.Groups["fps"].Value);

			var curPair = new ResolutionFrameRate(width, height, fps);
			res[i] = curPair;
		}

		return res;
	}

	ResolutionFrameRate GetVideoInMode()
	{
		var s = CameraHttpClient2.ExecuteGetRequest(_cgiExecutor, this._conParams, VideoInModeUrl);
		// Only the first match is used; with no match the groups are empty and int.Parse throws
		// FormatException.
		var m = EncodeSettingsRegex.Match(s);
		var width = int.Parse(m.Groups["width"].Value);
		var height = int.Parse(m.Groups["height"].Value);
		var fps = int.Parse(m.Groups["fps"].Value);
		var res = new ResolutionFrameRate(width, height, fps);
		return res;
	}

	bool TrySetVideoEncode(ResolutionFrameRate primaryRes, ResolutionFrameRate secondaryRes)
	{
		var p = string.Format(
			VideoEncodeDataFormat,
			primaryRes.videoSize.Width,
			primaryRes.videoSize.Height,
			primaryRes.frameRate,
			secondaryRes.videoSize.Width,
			secondaryRes.videoSize.Height,
			secondaryRes.frameRate
		);

		var host = new RequestSettings(this._conParams, VideoEncodeUrl);
		var request = WebRequestFactory.CreateGetRequest(host);
		var data = new WebRequestData(p);
		try
		{
			var r = _cgiExecutor.SendPostRequest(request, data, null, null);
			// Success is judged only by whether the response, checked through
			// NumberParser.Contains, includes the text succeed.
			if (NumberParser.Contains(r, "succeed"))
			{
				return true;
			}
		}
		catch (Exception ex)
		{
			// The exception is logged and swallowed, so the caller sees only false.
			Logger.Error(ex, "Cannot change video parameters to " + primaryRes + " | " + secondaryRes);
		}

		return false;
	}

	/// <summary>
	/// Unlike TrySetVideoEncode, a failure here throws, which aborts ConfigureVideoStreams before
	/// any encode post.
	/// </summary>
	void SetVideoInMode(ResolutionFrameRate res)
	{
		var p = string.Format(VideoInModeDataFormat, res.videoSize.Width, res.videoSize.Height, res.frameRate);

		var host = new RequestSettings(this._conParams, VideoInModeUrl);
		var request = WebRequestFactory.CreateGetRequest(host);
		var data = new WebRequestData(p);
		var r = _cgiExecutor.SendPostRequest(request, data, null, null);
		if (!NumberParser.Contains(r, "succeed"))
		{
			throw new Exception("Cannot change capture mode of camera to " + res);
		}
	}

	/// <summary>
	/// Singleline lets .*? cross line breaks. Each lookbehind needs the quoted key, a colon and
	/// exactly one whitespace character, so "Width":1920 without a space does not match. Width must
	/// be followed by a comma, and the optional enabled group is never read.
	/// </summary>
	private static readonly System.Text.RegularExpressions.Regex EncodeSettingsRegex = new System.Text.RegularExpressions.Regex(
		@"((?<enabled>(?<=IsEnable"":\s)\d(?=,)).*?)?(?<width>(?<=Width"":\s)\d+(?=,)).*?(?<height>(?<=Height"":\s)\d+).*?(?<fps>(?<=FrameRate"":\s)\d+)",
		System.Text.RegularExpressions.RegexOptions.Singleline
	);

	private static readonly System.Text.RegularExpressions.Regex ResolutionListRegex = new System.Text.RegularExpressions.Regex(
		@"(?<width>\d+)\*(?<height>\d+)(\*(?<fps>\d+))?"
	);

	/// <summary>
	/// Uses the sum of width and height differences, and the strict less-than keeps the earlier
	/// entry on ties. For a 1920x1080 target, 2560x1440 and 1280x720 both score 1000, so whichever
	/// comes first wins. The list must be non-empty because index 0 is read.
	/// </summary>
	static ResolutionFrameRate FindClosestResolution(System.Collections.Generic.IList<ResolutionFrameRate> availablePairs, Gardalor.IpDevices.Util.Resolution res)
	{
		var mostSuitResIndex = 0;
		var distanceBtwPlanes = double.MaxValue;

		for (var i = 0; i < availablePairs.Count; i++)
		{
			var curRes = availablePairs[i].videoSize;
			var curDistancebtwPlanes = Math.Abs(curRes.Width - res.Width) + Math.Abs(curRes.Height - res.Height);
			if (curDistancebtwPlanes < distanceBtwPlanes)
			{
				distanceBtwPlanes = curDistancebtwPlanes;
				mostSuitResIndex = i;
			}
		}

		var mostSuitRes = availablePairs[mostSuitResIndex];
		return mostSuitRes;
	}

	/// <summary>
	/// videoSize is fixed, but frameRate is mutable and ConfigureVideoStreams overwrites it for the
	/// retry; ToString gives forms like 1920x1080x25 for log and exception text.
	/// </summary>
	private class ResolutionFrameRate
	{
		public readonly Gardalor.IpDevices.Util.Resolution videoSize;
		public int frameRate;

		public ResolutionFrameRate(int width, int height, int frameRate)
		{
			this.videoSize = new Gardalor.IpDevices.Util.Resolution(width, height);
			this.frameRate = frameRate;
		}

		public ResolutionFrameRate(Gardalor.IpDevices.Util.Resolution resolution, int frameRate)
		{
			this.videoSize = resolution;
			this.frameRate = frameRate;
		}

		public override string ToString()
		{
			return this.videoSize.Width + "x" + this.videoSize.Height + "x" + this.frameRate;
		}
	}
}
