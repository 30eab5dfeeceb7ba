using System;
using Gardalor.NewArchive;
using ReadParameters = ReadParams; // what a read asks for, under its built name

/// <summary>
/// This stream always reports EndOfFile with no chunks, whatever the read parameters are.
/// </summary>
internal class EmptyMediaStream : IMediaStreamBase<MediaChunkWithDependencies>, IDisposable, IArchiveReaderSource
{
	public MediaChunkWithDependencies[] Read(ReadParameters readParams, out MediaStreamStatuses status)
	{
		status = MediaStreamStatuses.EOF;
		return new MediaChunkWithDependencies[0];
	}

	public void Dispose()
	{
		
	}
}
