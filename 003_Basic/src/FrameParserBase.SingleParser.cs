using System;
using Basic.Data;

// Written (the first-commit SingleParserV12.cs and SingleParserV22.cs read them on their base, declared
// nowhere): what the single-packet parsers are made with (the header reader, the packet handler, the bytes each packet
// begins with), and PrepareBuffer, which they call after moving the unread bytes to the buffer's start so that the next
// read of the given size fits (the base's _ensureMemory).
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
