/// <summary>
/// Holds the frame count and duration filled in by the native file-info call.
/// </summary>
public struct AviFileInfo
{
	public int FrameCount;
	public double Duration;
}
