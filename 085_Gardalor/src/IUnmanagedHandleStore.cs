using System;

internal interface IUnmanagedHandleStore
{
	/// <summary>
	/// The handle is an IntPtr.
	/// </summary>
	void SetHandleData(IntPtr handle, ArchiveFileLink link);

	ArchiveFileLink GetHandleData(IntPtr handle);

	void FreeHandle(IntPtr handle);
}
