using System;
using Gardalor.NewArchive;

/// <summary>
/// This stream always reports EndOfFile with no chunks, whatever the read parameters are.
/// </summary>
internal class EmptyMediaStream : IMediaStreamBase<MediaChunkWithDependencies>, IDisposable, IArchiveReaderSource
{
	public MediaChunkWithDependencies[] Read(ReadParameters readParams, out MediaStreamStatuses status)
	{
		status = MediaStreamStatuses.EndOfFile;
		return new MediaChunkWithDependencies[0];
	}

	public void Dispose()
	{
		
	}
}
