/*
 * Stores, fetches and removes folder snapshot links keyed by native handle.
 */
using System;

internal interface ILinkTable
{
	void SetLinks(IntPtr handle, FolderSnapshot links);

	FolderSnapshot GetLinks(IntPtr handle);

	void RemoveLinks(IntPtr handle);
}
