/*
 * Filters SDP media descriptions for H.264 video and extracts its SPS and PPS parameter sets. The
 * base filter receives a video media-line pattern and an audio one, and the overrides decide codec
 * support and parse format parameters. Parsed sets are stored in the VideoCodecConfig created at
 * construction.
 */
using Basic;
using Basic.Protocols.RtspRtp.Rtsp.Requests;
using Basic.Protocols.RtspRtp.Rtsp.SD;

public class SdpH264VideoParser : MediaDescriptionFilter
{
	public SdpH264VideoParser()
		: base("m\\s?=\\s?video", "m\\s?=\\s?audio")
	{
		base.CodecConfig = new VideoCodecConfig();
	}

	public SdpH264VideoParser(string videoPattern)
		: base(videoPattern, "m\\s?=\\s?audio")
	{
		base.CodecConfig = new VideoCodecConfig();
	}

	protected override bool IsCodecSupported(string line)
	{
		System.Text.RegularExpressions.Match match = CodecRegex.Match(line);
		// A line that does not match the codec pattern is accepted; only a matched codec name
		// lacking "264" is rejected.
		if (match.Success && !CodecNameComparer.Contains(match.Groups["codecName"].Value, "264"))
		{
			return false;
		}
		return true;
	}

	protected override bool ParseFormatParameters(string line)
	{
		string text = "";
		string text2 = "";
		string text3 = "";
		text = ResponseParser.GetParameterValue(line, "sprop-parameter-sets", new char[1] { '=' }, new char[4] { '%', '?', ' ', ';' });
		if (IsMediaFound)
		{
			// The first comma-separated entry is the SPS and the second the PPS; with a single
			// entry the PPS is decoded from an empty string.
			string[] array = text.Split(',');
			if (array.Length < 2)
			{
				text2 = array[0];
			}
			else
			{
				text2 = array[0];
				text3 = array[1];
			}
		}
		if (IsMediaFound && !string.IsNullOrEmpty(text))
		{
			byte[] sps = Base64Decoder.Decode(text2);
			byte[] pps = Base64Decoder.Decode(text3);
			((VideoCodecConfig)base.CodecConfig).ParameterSets = new ParameterSetPair(sps, pps);
		}
		// Returns true in every case, even when no parameter sets were found.
		return true;
	}
}
