/*
 * Builds a new parameter wrapper with fixed size and speed limits, the image dimensions left at
 * -1, and flags, debug painting and tracker type set to zero. It also exposes two track-length
 * constants.
 */
using Gardalor.Analysis;
using Gardalor.Analysis.TrackerNS;

public class ChannelDefaults
{
	public const int DefaultMinTrackLength = 10;
	public const int DefaultMaxLostFrames = 5;

	public static LibChannelParamWrapper GetDefaultSettings()
	{
		LibChannelParamWrapper res = new LibChannelParamWrapper();
		LibChannelParam p = new LibChannelParam();
		p.minHeight = 4500;
		p.minWidth = 4500;
		p.maxHeight = 13500;
		p.maxWidth = 13500;
		p.maxSpeedX = 60000;
		p.maxSpeedY = 60000;
		p.needDebugPaint = 0;
		p.flags = 0;
		p.imageWidth = -1;
		p.imageHeight = -1;
		p.trackerType = 0;
		res.param = p;
		return res;
	}
}
