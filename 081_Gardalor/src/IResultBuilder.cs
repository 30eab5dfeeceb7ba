/*
 * BuildResult returns an IMediaSource, the type that BuildResultWithRows then takes with a
 * read-only track list to return an IFrameDataReader; both methods also take a session reader and
 * a memory manager.
 */
using System.Collections.ObjectModel;
using Gardalor;

internal interface IResultBuilder
{
    IMediaSource BuildResult(IArchiveSessionReader sessionReader, string name, IBytesMemoryManager memoryManager);
    IFrameDataReader BuildResultWithRows(IArchiveSessionReader sessionReader, IMediaSource mediaSource, ReadOnlyCollection<TrackReference> tracks, IBytesMemoryManager memoryManager);
}
