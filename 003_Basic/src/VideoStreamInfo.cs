/*
 * Chooses a codec-specific SDP track parser from the rtpmap codec name and delegates to it.
 * TryParseVideoFormat maps the name to a format, stores a matching parser in _current, and hands
 * it the track text. SetupState reads from _current, so it needs a prior call that found a
 * supported codec. The constructor gives the base the patterns for video and audio media lines.
 */
using System.Text.RegularExpressions;

using Gardalor.Config;

public class VideoStreamInfo : SdpTrackParser
{
	/// <summary>
	/// Replaced on each supported format. An unsupported format leaves the previous parser in
	/// place.
	/// </summary>
	private SdpTrackParser _current;

	/// <summary>
	/// Throws NullReferenceException until a supported format has been parsed.
	/// </summary>
	public override VideoCodec2 SetupState => _current.SetupState;

	/// <summary>
	/// Uses the same mapping as parser selection, so a track counts as video exactly when it names
	/// a supported codec.
	/// </summary>
	protected override bool IsVideoTrack(string videoTrackInfo)
	{
		return GetVideoStreamFormat(videoTrackInfo) != VideoStreamFormats.Unsupported;
	}

	public override bool TryParseVideoFormat(string videoTrackInfo)
	{
		VideoStreamFormats format = GetVideoStreamFormat(videoTrackInfo);

		switch (format)
		{
			case VideoStreamFormats.H264:
				// A new parser is created for every call, so no state carries over between tracks.
				_current = new H264SdpMediaParser(false);
				break;

			case VideoStreamFormats.H265:
				_current = new HevcFormatHandler();
				break;

			case VideoStreamFormats.Jpeg:
				_current = new JpegFormatHandler();
				break;

			case VideoStreamFormats.Mpeg4:
				_current = new Mpeg4FormatHandler();
				break;

			default:
				LogFacade.LogDebugMessage(string.Format("Can't initialize video codec - unsupported video format. Track info: {0}", videoTrackInfo));
				return false;
		}

		return _current.TryParseVideoFormat(videoTrackInfo);
	}

	private VideoStreamFormats GetVideoStreamFormat(string videoTrackInfo)
	{
		//Подуем разобрать codec по параметру rtpmap, видим что это, например, MP4V-ES/11314
		var result = RtpmapRegex.Match(videoTrackInfo);
		// A track with no codecName in its rtpmap is unsupported, and an error is logged.
		if (!result.Groups["codecName"].Success)
		{
			LogFacade.LogErrorMessage("Video codec information was not found in device response");
			return VideoStreamFormats.Unsupported;
		}

		string codecName = result.Groups["codecName"].Value;

		// Case-insensitive substring checks run in order, and the first match wins. For example,
		// "MP4V-ES/90000" gives Mpeg4.
		if (StringMatcher.ContainsIC(codecName, "H264"))
		{
			return VideoStreamFormats.H264;
		}
		else if (StringMatcher.ContainsIC(codecName, "H265"))
		{
			return VideoStreamFormats.H265;
		}
		else if (StringMatcher.ContainsIC(codecName, "jpeg"))
		{
			return VideoStreamFormats.Jpeg;
		}
		else if (StringMatcher.ContainsIC(codecName, "MP4V") || StringMatcher.ContainsIC(codecName, "mpeg4"))
		{
			return VideoStreamFormats.Mpeg4;
		}
		else
		{
			LogFacade.LogErrorMessage(string.Format("Unsupported video codec cannot be initialized. Codec name - {0}", codecName));
			return VideoStreamFormats.Unsupported;
		}
	}

	/// <summary>
	/// The patterns allow optional whitespace around '=', so both "m=video" and "m = video" match.
	/// </summary>
	public VideoStreamInfo() : base(@"m\s?=\s?video", @"m\s?=\s?audio")
	{
	}
}
