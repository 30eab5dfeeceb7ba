/*
 * Connects the archive reader to an RTSP playback session. It picks the stream parser from the
 * configured video format and reads the playback scale from RTSP responses. CreateRtspStreamInfo
 * maps four formats to stream-info objects and throws ConnectionException for any other.
 * ApplyScaleFromResponse stores a found scale in _iPrKPvyTcehEGKkKmD9fPu1ul1w before handing off
 * to the base handling.
 */
using System;
using System.Text.RegularExpressions;
using Gardalor.Config;
using Basic.Exceptions;

internal class ArchiveRtspSession : ArchiveReader
{
	/// <summary>
	/// Captures one digit with an optional fraction after a dot or comma, so "Scale: 2.000" gives
	/// "2.000" and "scale:0,5" gives "0,5".
	/// </summary>
	private static readonly Regex _scaleRegex = new Regex(@"Scale:\s?(?<scale>[0-9]([.,][0-9]+)?)", RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);

	public ArchiveRtspSession(FrameSink sink, Gardalor.ITcpClientFactory tcpClientFactory, DateTime start, DateTime end, string speed = "1.000", string extra = null) : base(sink, tcpClientFactory, start, end, speed, extra, null)
	{
	}

	protected override RtspStreamInfo CreateRtspStreamInfo(VideoStreamFormats videoFormat)
	{
		RtspStreamInfo streamInfo;
		switch (DynacolorStreamConfig.VideoFormat)
		{
		case VideoStreamFormats.H264Rtsp:
			// The H264 parser gets a pattern for an SDP media line such as "m=video ... H264",
			// with optional spaces around the equals sign.
			streamInfo = new H264StreamInfo(@"m\s?=\s?video.*?H264");
			break;
		case VideoStreamFormats.Mpeg4Rtsp:
			streamInfo = new Mpeg4StreamInfo();
			break;
		case VideoStreamFormats.Jpeg:
			streamInfo = new MjpegStreamInfo();
			break;
		case VideoStreamFormats.H265Rtsp:
			streamInfo = new H265StreamInfo();
			break;
		default:
			throw new ConnectionException("Не выбран видеоформат при попытке подключения RTSP {4A43C137-9023-441F-A54B-65ED93BA91A6}");
		}

		return streamInfo;
	}

	protected override bool ApplyScaleFromResponse(string response)
	{
		Match match = _scaleRegex.Match(response);
		string scale = match.Groups["scale"].Value;
		// A response with no Scale header leaves the stored scale as it was, and the base handling
		// runs in both cases.
		if (!string.IsNullOrEmpty(scale))
		{
			_iPrKPvyTcehEGKkKmD9fPu1ul1w = scale;
		}
		return base.ApplyScaleFromResponse(response);
	}
}
