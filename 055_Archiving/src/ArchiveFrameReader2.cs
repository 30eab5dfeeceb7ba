using System;
using Gardalor.NewArchive;

/// <summary>
/// Frame reader that opens cursors over a ReaderSource and must be disposed.
/// </summary>
public interface ArchiveFrameReader2 : IDisposable
{

	FrameCursor OpenCursor
		( ReaderSource source
		, bool firstFlag, double rate, bool secondFlag, bool thirdFlag, int count
		);
}
