/*
 * Contract that loads an index, returning a worker plus handle and state outputs.
 */
using System;
using System.Collections.Generic;

interface IIndexLoader
{
	IArchiveWorker LoadIndex(IFileLinkWriter writer, out List<IntPtr> handles, out IndexState state);
}
