using System;
using Basic.Data;

// What the single-packet parsers (SingleParserV12.cs and SingleParserV22.cs read these on their base) are made with (the
// header reader, the packet handler, the bytes each packet begins with), and PrepareBuffer, which they call after moving
// the unread bytes to the buffer's start so that the next read of the given size fits (the base's _ensureMemory).
public abstract partial class FrameParserBase
{
	protected Func<ByteDataChunk, SegmentHeader> messageInfoCalculator;

	protected Action<ByteDataChunk, byte> analysePacket;

	protected byte[] beginCharacters;

	protected void PrepareBuffer(int neededLength)
	{
		_ensureMemory(neededLength);
	}
}
