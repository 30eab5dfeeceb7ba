/*
 * Declares archive episode transfer contracts: a frame reader that steps through raw frames, and a
 * frame source that opens archive sessions and streams over an analytics-server connection. A
 * transfer uploads an episode from a frame reader or starts a download, and further contracts
 * supply frame readers and video fragments. The enums describe download status and whether a
 * server's episode queue is ready.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.ArchiveEpisodes;
using Gardalor.Archiving;
using Gardalor.RealTimeFrameProviding;

public interface IArchiveEpisodeDownloader
{
    Task<ArchiveEpisodeDownloadStatus> GetDownloadStatusAsync();
}

public interface IFrameReader : IDisposable
{
    RawFrameWrapper CurrentFrame { get; }

    Task<bool> TryReadNextFrameAsync();
}

public interface IArchiveFrameSource
{
    ArchiveSessionHandle CreateArchiveSession(AnalyticsServerConnection connection, long episodeId, IFrameReader frameReader);

    ArchiveStreamHandle CreateArchiveStream(AnalyticsServerConnection connection, ArchiveFramesReceiverParams receiverParams, int streamIndex, long fragmentId);
}

public interface IArchiveEpisodeTransfer : IDisposable
{
    Task<ArchiveEpisodeUploadStatus> UploadEpisodeAsync(long episodeId, IFrameReader frameReader, CancellationToken cancellationToken);

    Task<IArchiveEpisodeDownloader> StartEpisodeDownloadAsync(long episodeId, ArchiveFramesReceiverParams receiverParams, int streamIndex, CancellationToken cancellationToken);
}

internal interface IFrameReaderFactory : IService
{
    IFrameReader OpenFrameReader(ArchiveEpisodeRequest request, CancellationToken cancellationToken);
}

internal interface IVideoFragmentProvider
{
    /// <summary>
    /// Returns the fragments for one channel that fall in the time range from the from value to the
    /// to value.
    /// </summary>
    IEnumerable<VideoFragment> GetFragments(Guid channelId, DateTime from, DateTime to);
}

namespace Gardalor.ArchiveEpisodes
{
    /// <summary>
    /// Status returned by IArchiveEpisodeDownloader.GetDownloadStatusAsync.
    /// </summary>
    public enum ArchiveEpisodeDownloadStatus
    {
        InProcess,
        EndOfFragment,
        DownloadCancelled,
        ConnectionLost,
        UnknownError,
        FragmentNotFound
    }

    public enum ServerEpisodesQueueStatus
    {
        RetryLater,
        EpisodeReadyForUpload
    }
}
