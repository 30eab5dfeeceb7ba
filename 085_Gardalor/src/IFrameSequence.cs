/*
 * Contract collecting file access events and returning those from a position across segments.
 */
using System.Collections.Generic;

interface IFrameSequence
{
	void AddFrame(FileAccessEvent file);
	List<FileAccessEvent> GetFramesFrom(long position, List<FrameSegment> segments);
}
