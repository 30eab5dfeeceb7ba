/*
 * Declares a locator that returns an archive writer together with handle pointers and a handle
 * set, and a size calculator for a space query.
 */
using System;
using System.Collections.Generic;

internal interface IHandleLocator
{
	IArchiveWriter LocateHandles(IFileLinkUpdater updater, out List<IntPtr> handles, out HandleSet handleSet);
}
internal interface IFileSizeCalculator
{
	Int64 CalculateSize(SpaceQuery query, IArchiveReader reader);
}
