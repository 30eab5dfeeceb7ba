/*
 * Declares reading a frame index into a writer, also returning native handles and index info.
 */
using System;
using System.Collections.Generic;

internal interface IFrameIndexReader
{
	IArchiveIndexWriter ReadFrameIndex(IFileLinkStore store, out List<IntPtr> handles, out FrameIndexInfo info);
}
