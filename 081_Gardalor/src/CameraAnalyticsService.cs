/*
 * Declares the service contracts for camera video analytics. They cover uploading archive episodes
 * and starting their downloads, creating a CameraAnalyser2 for a SecChannel, starting and stopping
 * analytics per camera, and opening analytics-server connections and subscribing to their events.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.ArchiveEpisodes;
using Gardalor.Archiving;
using Gardalor.Config;
using Gardalor.VideoAnalyticsServer;

public interface IArchiveEpisodeUploader : IService
{
    Task<ArchiveEpisodeUploadStatus> UploadEpisodeAsync(ArchiveEpisodeRequest request, CancellationToken cancellationToken);
    /// <summary>
    /// The returned downloader reports progress through GetDownloadStatusAsync as an
    /// ArchiveEpisodeDownloadStatus.
    /// </summary>
    Task<IArchiveEpisodeDownloader> StartEpisodeDownloadAsync(ArchiveFramesReceiverParams receiverParams, int streamIndex, long episodeId, CancellationToken cancellationToken);
}

public interface ICameraAnalyserFactory : IService
{
    CameraAnalyser2 CreateCameraAnalyser(SecChannel secChannel);
}

internal interface ICameraAnalyticsService : IService
{
    Task StartAnalytics(AnalyticsCameraInfo cameraInfo);
    /// <summary>
    /// Stopping needs only the camera Guid, while starting takes the full AnalyticsCameraInfo.
    /// </summary>
    Task StopAnalytics(Guid cameraId);
}

public interface IAnalyticsServerConnectionService : IService
{
    Task<AnalyticsServerConnection> CreateConnectionAsync(SecChannel secChannel);
    /// <summary>
    /// Takes an AnalyticsServerConnection, such as the one CreateConnectionAsync returns, together
    /// with its SecChannel.
    /// </summary>
    Task SubscribeOnVideoAnalyticsServerEventsAsync(AnalyticsServerConnection webSocketConnection, SecChannel secChannel, CancellationToken cancellationToken);
}
