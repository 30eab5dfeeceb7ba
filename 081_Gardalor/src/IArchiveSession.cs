/*
 * A disposable archive session makes a writer from a key-file name, and a reader over selected
 * entries of a writer.
 */
using System;
using System.Collections.ObjectModel;
using Gardalor;

internal interface IArchiveSession : IDisposable
{
    IArchiveWriter CreateWriter(string nameKeyFile, IBytesMemoryManager bytesMemoryManager);
    IBytesReader CreateReader(IArchiveWriter openFile, ReadOnlyCollection<ArchiveEntryInfo> selectedGuids, IBytesMemoryManager bytesMemoryManager);
}
