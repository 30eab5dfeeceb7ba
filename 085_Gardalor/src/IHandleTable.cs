/*
 * Contract mapping native handles to file links, with set, get and remove.
 */
using System;

interface IHandleTable
{
	void SetEntry(IntPtr handle, FileLinks links);
	FileLinks GetEntry(IntPtr handle);
	void RemoveEntry(IntPtr handle);
}
