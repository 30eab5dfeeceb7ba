/*
 * Associates folder snapshots with unmanaged buffer pointers, and lets them be looked up and
 * released by pointer.
 */
using System;
using Gardalor.NewArchive;

internal interface IUnmanagedBufferMap
{
	void SetLinks(IntPtr buffer, FolderSnapshot links);
	FolderSnapshot GetLinks(IntPtr buffer);
	void Release(IntPtr buffer);
}
