/// <summary>
/// Supplies a frame's region collection and a processor for the frame itself.
/// </summary>
public interface IFrameSource
{
	IRegionCollection GetRegions();

	IFrameRegionProcessor GetFrame();
}
