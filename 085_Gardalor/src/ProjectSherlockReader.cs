/*
 * Holds small value types for reading the archive: a media type code with a text key, per-record
 * lists of timed values, and a native handle paired with a folder snapshot.
 */
using System;
using System.Collections.Generic;
using Gardalor.Archiving;
using Gardalor.NewArchive;
using Archive;

class MediaTypeCode
{
	public readonly Gardalor.NewArchive.MediaTypes MediaType;
	public readonly int SubType;

	public string Key
	{
		get
		{
			// A subtype of zero or less gives only the numeric media type, e.g. "3"; otherwise the
			// key adds the subtype after a dot, e.g. "3.2".
			if (SubType <= 0) return $"{(int) MediaType}";
			return $"{(int) MediaType}.{SubType}";
		}
	}

	public MediaTypeCode(Gardalor.NewArchive.MediaTypes mediaType, int subType)
	{
		MediaType = mediaType;
		SubType = subType;
	}
}

class ValueTimelines
{
	public readonly List<ValueWithTime<FileAccessEvent>> PrimaryValues = new List<ValueWithTime<FileAccessEvent>>();
	public readonly List<ValueWithTime<FileAccessEvent>> SecondaryValues = new List<ValueWithTime<FileAccessEvent>>();
	public readonly List<ValueWithTime<ArchiveIndex>> DoubleValues = new List<ValueWithTime<ArchiveIndex>>();
}

class NativeHandleBinding
{
	public readonly IntPtr Handle;
	public readonly FolderSnapshot Kind;
	public NativeHandleBinding(IntPtr handle, FolderSnapshot kind)
	{
		Handle = handle;
		Kind = kind;
	}
}
