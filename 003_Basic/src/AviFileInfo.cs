/// <summary>
/// Holds a video's frame count and its length in seconds, which AvpGetFileInfo fills.
/// </summary>
public struct AviFileInfo
{
  public int FrameCount;
  public double DurationSeconds;
}
