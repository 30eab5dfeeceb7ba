/*
 * Stores the file links and date fragments of each native file handle in two unmanaged-array
 * dictionaries, one for each part. Writes, reads and removals take one lock, so both maps change
 * together. Fragment ranges are kept as BinaryDateRange longs and converted back to DateTimeRange
 * on read.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using Gardalor.Csp.Interfaces;
using Gardalor.Csp.Transcoding;
using Gardalor.DataService;
using Gardalor.DataService.Interfaces.Archive;
using Gardalor.DebugTools;
using Gardalor.Diagnostic;
using Gardalor.Memory;
using Gardalor.Securus;
using Gardalor.Tasks;
using Gardalor.Util;

internal class FileLinkStore : IFileLinkStore
{
    public void SetFileLinks(IntPtr fileHandle, _uGGCNdov7a89ivfkg12D3SdRBd1 fileLinks)
    {
        lock (_syncRoot)
        {
            // A second call for the same handle replaces both entries instead of merging them.
            _fileToFileLinks[fileHandle] = FileLink._QhVrXranvIor1uYTxXLThqgnJX(fileLinks._Ra6sEUUwAcCiHRAAZXjVAs5cdIbA);
            _fileToFragments[fileHandle] = BinaryDateRange.ToBinaryRanges(fileLinks._rx1mXJORapfUz1HrzXA4DPDHDSO);
        }
    }

    public _uGGCNdov7a89ivfkg12D3SdRBd1 ReadFileLinks(IntPtr fileHandle)
    {
        lock (_syncRoot)
        {
            FileLink[] links;
            // If either part is missing, the result is null instead of a partial object.
            if (!_fileToFileLinks.TryGetValue(fileHandle, out links))
            {
                return null;
            }
            BinaryDateRange[] fragments;
            if (!_fileToFragments.TryGetValue(fileHandle, out fragments))
            {
                return null;
            }

            // Each read builds a new object from converted copies of the stored arrays.
            return new _uGGCNdov7a89ivfkg12D3SdRBd1(FileLink._QhVrXranvIor1uYTxXLThqgnJX(links),
                BinaryDateRange.ToDateRanges(fragments));
        }
    }

    public void RemoveFileLinks(IntPtr fileHandle)
    {
        lock (_syncRoot)
        {
            // Removing a handle that is not present is expected to leave the maps as they are.
            _fileToFileLinks.Remove(fileHandle);
            _fileToFragments.Remove(fileHandle);
        }
    }

    /// <summary>
    /// These two maps must always hold the same handles. Only the lock-protected set and remove
    /// methods change them.
    /// </summary>
    private readonly UnmanagedArrayDictionary<IntPtr, FileLink> _fileToFileLinks =
        new UnmanagedArrayDictionary<IntPtr, FileLink>();

    private readonly UnmanagedArrayDictionary<IntPtr, BinaryDateRange> _fileToFragments =
        new UnmanagedArrayDictionary<IntPtr, BinaryDateRange>();

    private readonly object _syncRoot = new object();
}
