/// <summary>
/// Which video frames a decoding subscriber lets the decoder skip, from skipping none to decoding key frames only.
/// The order counts: merging subscribers keeps the lowest value, so the subscriber needing most frames wins.
/// </summary>
public enum VideoRequiredFramesSkippingModes
{
	DisableFramesSkippingForH264,
	Auto,
	Fps,
	JustIFrameIfMissingReference,
	JustDecodedIFrame,
	SkipBFrames,
	SkipAllDependentFrames,
	KeyFramesOnly
}
