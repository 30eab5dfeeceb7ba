/*
 * Wraps an IResultBuilder so that opening sources and creating frame readers stop working once the
 * provider is disposed. Both interface methods pass this provider as the owner to the builder.
 * Dispose notifies Disposing subscribers once and logs any exception instead of throwing.
 */
using System;
using System.Collections.ObjectModel;
using Gardalor;
using Gardalor.ClientServer.Rtsp.Utils;

internal class MediaSourcesProvider : IDisposable, IArchiveSessionReader
{
	private readonly IResultBuilder sourcesStorage;

	private bool disposed;

	public event Action<IArchiveSessionReader> Disposing;

	public MediaSourcesProvider(IResultBuilder mediaSourcesStorage)
	{
		if (mediaSourcesStorage == null)
		{
			throw new ArgumentNullException("mediaSourcesStorage");
		}
		sourcesStorage = mediaSourcesStorage;
	}

	public void Dispose()
	{
		try
		{
			if (!disposed)
			{
				// The handler is detached before it is invoked, so subscribers run at most once
				// even if Dispose is called again from inside a handler.
				Action<IArchiveSessionReader> action = Disposing;
				Disposing = null;
				action?.Invoke(this);
				// The flag is set only after the handlers return, so the provider still accepts
				// calls while they run.
				disposed = true;
			}
		}
		catch (Exception ex)
		{
			ErrorLogger.Log(ex, "SourcesProvider->Dispose");
		}
	}

	IMediaSource IArchiveSessionReader.OpenReader(string sourceId, IBytesMemoryManager bytesMemoryManager)
	{
		ThrowIfDisposed();
		return sourcesStorage.BuildResult(this, sourceId, bytesMemoryManager);
	}

	IFrameDataReader IArchiveSessionReader.CreateFrameReader(IMediaSource source, ReadOnlyCollection<TrackReference> preferredRtpTrackDescriptions, IBytesMemoryManager bytesMemoryManager)
	{
		ThrowIfDisposed();
		return sourcesStorage.BuildResultWithRows(this, source, preferredRtpTrackDescriptions, bytesMemoryManager);
	}

	private void ThrowIfDisposed()
	{
		if (disposed)
		{
			throw new RtspDisposedException("SourcesProvider");
		}
	}
}
