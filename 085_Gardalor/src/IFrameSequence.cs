using System.Collections.Generic;

/// <summary>
/// Frames from GetFramesFrom are selected by position and by the given segments.
/// </summary>
interface IFrameSequence
{
	void AddFrame(ArchiveFile file);
	List<ArchiveFile> GetFramesFrom(long position, List<FrameSegment> segments);
}
