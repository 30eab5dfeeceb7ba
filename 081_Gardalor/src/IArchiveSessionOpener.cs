/*
 * Offers the same writer and reader creation as a session, with the session passed in explicitly
 * as the first argument.
 */
using System.Collections.ObjectModel;
using Gardalor;

internal interface IArchiveSessionOpener
{
    IArchiveWriter CreateWriter(IArchiveSession fs, string initialString, IBytesMemoryManager bytesMemoryManager);
    IBytesReader CreateReader(IArchiveSession fs, IArchiveWriter fsArchive, ReadOnlyCollection<ArchiveEntryInfo> selectedGuids, IBytesMemoryManager bytesMemoryManager);
}
