/*
 * Declares attaching folder snapshots to native handles, reading them back, and freeing the
 * handles.
 */
using System;

internal interface IUnmanagedHandleStore
{
	void SetHandleData(IntPtr handle, FolderSnapshot link);

	FolderSnapshot GetHandleData(IntPtr handle);

	void FreeHandle(IntPtr handle);
}
