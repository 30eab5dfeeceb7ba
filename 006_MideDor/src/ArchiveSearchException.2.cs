/*
 * Exception that MediaFileFinder throws when a search session can't be created.
 */
using System;

internal class ArchiveSearchException : Exception
{
	public ArchiveSearchException()
	{
	}

	public ArchiveSearchException(String message)
		: base(message)
	{
	}
}
