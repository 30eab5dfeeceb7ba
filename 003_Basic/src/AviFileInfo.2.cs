/// <summary>
/// Frame count, duration and codec id that avpGetFileInfo fills in.
/// </summary>
public struct AviFileInfo {
	public int FrameCount;
	public double Duration;
	public int CodecId;
}
