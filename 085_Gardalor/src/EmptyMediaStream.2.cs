/*
 * Provides a media reader that has no content: every Read returns an empty array and reports
 * EndOfStream, and Dispose does nothing.
 */
using System;
using Gardalor.NewArchive;
using Gardalor.RecordRegions.Interfaces;

internal class EmptyMediaStream : IMediaStreamBase<MediaChunkWithDependencies>, IDisposable, IMediaReader2
{
    public MediaChunkWithDependencies[] Read(ArchiveSessionTarget readParams, out MediaStreamStatuses status)
    {
        status = MediaStreamStatuses.EndOfStream;
        return new MediaChunkWithDependencies[] { };
    }

    public void Dispose()
    {
    }
}
