/*
 * Parses the HEVC part of an SDP description. The constructor passes patterns for the video and
 * audio media lines and installs an HevcVideoCodec as SetupState. IsVideoTrack checks the rtpmap
 * codec name, and TryParseVideoFormat decodes the base64 parameter sets into that codec.
 */
using System.Text.RegularExpressions;

public class HevcFormatHandler : SdpTrackParser
{
	public HevcFormatHandler() :
		base("m\\s?=\\s?video", "m\\s?=\\s?audio")
	{
		SetupState = new HevcVideoCodec();
	}

	protected override bool IsVideoTrack(string sdpVideoPart)
	{
		Match match = RtpmapRegex.Match(sdpVideoPart);

		// With no rtpmap match the track is accepted; only a named codec other than 265 or hevc,
		// compared ignoring case, is logged and rejected.
		if (match.Success)
		{
			string foundedCodecName = match.Groups["codecName"].Value;

			if (!StringMatcher.EqualsIgnoreCase(foundedCodecName, "265") &&
			    !StringMatcher.EqualsIgnoreCase(foundedCodecName, "hevc"))
			{
				LogFacade.LogErrorMessage(string.Format("Wrong video format might be chosen. Expected H265 (HEVC), but device returned - {0}", foundedCodecName));
				return false;
			}
		}

		return true;
	}

	public override bool TryParseVideoFormat(string sdpVideoPart)
	{
		// Parameter sets are read only once IsRtpStarted is set; otherwise nothing is stored, yet
		// the method still returns true.
		if (IsRtpStarted)
		{
			// Each value is taken after '=' and cut at '%', '?', space or ';', the delimiters
			// passed here.
			string ppsBase64Data = TextParser.ExtractBetweenChars(sdpVideoPart, "sprop-pps", new[] { '=' }, new[] { '%', '?', ' ', ';' });
			string spsBase64Data = TextParser.ExtractBetweenChars(sdpVideoPart, "sprop-sps", new[] { '=' }, new[] { '%', '?', ' ', ';' });
			string vpsBase64Data = TextParser.ExtractBetweenChars(sdpVideoPart, "sprop-vps", new[] { '=' }, new[] { '%', '?', ' ', ';' });

			byte[] sps = BitConverterHelper.DecodeBase64(spsBase64Data);
			byte[] pps = BitConverterHelper.DecodeBase64(ppsBase64Data);
			byte[] vps = BitConverterHelper.DecodeBase64(vpsBase64Data);
			((HevcVideoCodec)SetupState).ParameterSets = new HevcParameterSets(sps, pps, vps);
		}

		return true;
	}
}
