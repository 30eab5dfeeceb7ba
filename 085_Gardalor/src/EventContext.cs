/*
 * Bundles an identifier with a fixed set of collaborators and two values, all supplied once to the
 * constructor and exposed through read-only properties. GetItems passes the stored identifier to
 * the Store registry, so items are looked up per context Id.
 */
using System;
using System.Collections.ObjectModel;

internal class EventContext
{
	public Guid Id { get; private set; }
	public IArchiveFileIndex Source { get; private set; }
	public SynchronizerRegistry Category { get; private set; }
	public IWriteStatusProvider Target { get; private set; }
	public IChannelItemRegistry Store { get; private set; }
	public IChannelSink Delivery { get; private set; }
	public ISessionConverter Metadata { get; private set; }
	public ArchiveIoCounter RoutingKey { get; private set; }
	public ILinkTable Channel { get; private set; }
	public IDownloadRegistry Priority { get; private set; }
	public LayerThrottle Timestamp { get; private set; }
	public int RetryCount { get; private set; }
	public ArchiveCallbacks Filter { get; private set; }

	/// <summary>
	/// The parameter order differs from the property order: localization is assigned to Filter, fps
	/// to RetryCount and stream, the last argument, to Timestamp, so callers must pass values
	/// positionally in this sequence.
	/// </summary>
	public EventContext( Guid source, IArchiveFileIndex hybridCache, SynchronizerRegistry databaseProvider, IWriteStatusProvider server, IChannelItemRegistry sourceStore, IChannelSink cameraService, ISessionConverter task, ArchiveIoCounter taskExecution, ILinkTable uiLogger, IDownloadRegistry applicationService, ArchiveCallbacks localization, int fps, LayerThrottle stream )
	{
		Id = source;
		Source = hybridCache;
		Category = databaseProvider;
		Target = server;
		Store = sourceStore;
		Delivery = cameraService;
		Metadata = task;
		RoutingKey = taskExecution;
		Channel = uiLogger;
		Priority = applicationService;
		Timestamp = stream;
		RetryCount = fps;
		Filter = localization;
	}

	/// <summary>
	/// Returns whatever the Store returns for this Id; with InMemorySubscriptionStore that is a
	/// copy taken at call time.
	/// </summary>
	public ReadOnlyCollection<StreamDescription> GetItems()
	{
		return Store.GetItems( Id );
	}
}
