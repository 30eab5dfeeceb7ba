/*
 * Names the MPEG audio format through a static FormatName string, with no per-instance settings.
 */
using Gardalor.Frames.Sound;
using Gardalor.Config;

public class MpegAudioFormat : CodecBase
{
	public static string FormatName
	{
		get { return "MPEG Audio"; }
	}
}
