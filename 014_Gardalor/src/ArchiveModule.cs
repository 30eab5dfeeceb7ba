using System;
using System.Collections.Generic;
using System.IO;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.NewArchive;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// The server's archive: the one drives service that the archive's parts and the drive requests share, and the
/// archive infos of the system's servers, and the features the licence leaves out of the archive's thinning plans;
/// the archive service (one instance) gives the archive frame receivers to the stream server and the frame sources;
/// the clients' requests for the intervals the archive holds (ArchiveDateTimeIntervalRequestProcessor) are answered,
/// and a client's cross-camera tracking result is kept on the archive's drive (TrackingResultSaveRequestProcessor);
/// a client's search of the archive's saved events of one type (SpecialEventsRequest) and of its unified log
/// (UnifiedLogEventsRequest) is answered from its events database (SpecialEventsRequestProcessor,
/// UnifiedLogEventsRequestProcessor); a client's interactive search of the motion objects (InteractiveSearchRequest)
/// is answered from the motion object store with the analysis factory's indexator (InteractiveSearchRequestProcessor).
/// </summary>
public class ArchiveModule : RegistrationModule
{
	public override void RegisterServices(ServiceRegistry2 registry, ExecutionContext context)
	{
		registry.Register<ArchiveDrivesService, ArchiveDrivesService>();
		registry.Register<IArchiveServerInfoSource, ArchiveServerInfoSource>();
		// Archive thinning is a feature the licence gives; until a licence says so it is left out.
		registry.RegisterInstance(new ArchiveQueue(true));
		registry.Register<ArchiveReader, ServerArchiveReader>();
		registry.Register<ArchiveScheduler, ArchiveService>();
		registry.Register<ArchiveFramesReceiverFabric, ArchiveService>();
		registry.Register<AnalyseFabric, AnalysisServiceFactory>();
	}

	public override void RegisterProcessors(ProcessorRegistry registry, ExecutionContext context)
	{
		registry.Register<Gardalor.ClientServer.ArchiveProcessors.ArchiveDateTimeIntervalRequestProcessor>();
		registry.Register<Gardalor.Analysis.NeuroTracking.TrackingResultSaveRequestProcessor>();
		registry.Register<Gardalor.ClientServer.ArchiveFramesRequestProcessor>();
		registry.Register<Gardalor.ClientServer.GetFragmentsIntervalRequestProcessor>();
		registry.Register<Gardalor.ClientServer.GetFragmentsRudeRequestProcessor>();
		registry.Register<Gardalor.ClientServer.SpecialEventsRequestProcessor>();
		registry.Register<Gardalor.ClientServer.UnifiedLogEventsRequestProcessor>();
		registry.Register<InteractiveSearch.Common.InteractiveSearchRequestProcessor>();
		registry.Register<InteractiveSearch.Common.CrossCameraTracking.CrossCameraTrackingStepRequestProcessor>();
		// The neuro tracking step derives 088's and takes the same request: registered after it, it answers.
		registry.Register<Gardalor.Analysis.CrossCameraTracking.NeuroTrackingStepRequestProcessor>();
		registry.Register<Gardalor.Analysis.CrossCameraTracking.CrossCameraTrackingStartRequestProcessor>();
	}
}

/// <summary>
/// The archive of the running server (ServerContext.GetArchiveReader): the server makes its archive when it runs,
/// after the services that read it are built, so each call goes to the archive the server has then.
/// </summary>
public class ServerArchiveReader : ArchiveReader
{
	private static ArchiveReader Archive
	{
		get { return ServerContext.GetArchiveReader(); }
	}

	public DateTime? GetLastRecordTime() { return Archive.GetLastRecordTime(); }
	public long GetTotalArchiveSizeMb() { return Archive.GetTotalArchiveSizeMb(); }
	public long GetArchiveWriteBytesPerSecond() { return Archive.GetArchiveWriteBytesPerSecond(); }
	public bool HasAllDrivesCorrupted() { return Archive.HasAllDrivesCorrupted(); }
	public List<DriveType> GetArchiveWritingDriveTypes() { return Archive.GetArchiveWritingDriveTypes(); }
	public double GetArchiveWriteVideoFramesPerSecond() { return Archive.GetArchiveWriteVideoFramesPerSecond(); }
	public double GetArchiveWriteSoundFramesPerSecond() { return Archive.GetArchiveWriteSoundFramesPerSecond(); }
	public bool HasErrorInFramesSaving() { return Archive.HasErrorInFramesSaving(); }
	public bool HasErrorInDbSaving() { return Archive.HasErrorInDbSaving(); }
	public ArchiveReaderBase GetReadFramesMethods() { return Archive.GetReadFramesMethods(); }
	public ArchiveReaderBase GetReader() { return Archive.GetReader(); }
	public bool IsOutsideIFramesCache(Guid channelId, DateTime time) { return Archive.IsOutsideIFramesCache(channelId, time); }
	public IMediaReader<MediaRequest> CreateStreamReader(MediaRequest request) { return Archive.CreateStreamReader(request); }
	public IMediaReader<MediaRequest> GetMediaReader(MediaRequest request) { return Archive.GetMediaReader(request); }
	public IMediaReader<MediaRequest> CreateMediaReader(MediaRequest request) { return Archive.CreateMediaReader(request); }
	public IErrorFragmentsSource GetErrorFragmentsSource() { return Archive.GetErrorFragmentsSource(); }
	public int FindSpecialEvents(FindSpecialEventsOptions options, out List<IArchiveEvent> events) { return Archive.FindSpecialEvents(options, out events); }
	public int FindUnifiedLogEvents(FindUnifiedLogEventsOptions options, out List<IArchiveEventWithInitiator> events) { return Archive.FindUnifiedLogEvents(options, out events); }
	public bool IsDepthLimited() { return Archive.IsDepthLimited(); }
	public DateTime GetLimitTimeUtc() { return Archive.GetLimitTimeUtc(); }
	public DateTime GetSpaceMaxEndTimestampUtc() { return Archive.GetSpaceMaxEndTimestampUtc(); }
	public DependencyStream CreateSyncStreamReader(MediaStream stream, MediaRequest request) { return Archive.CreateSyncStreamReader(stream, request); }

}
