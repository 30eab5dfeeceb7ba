using System;
using System.Linq;
using Gardalor.ConfigProviding;

/// <summary>
/// The server's handler of the providers' requests, as the service module binds it (RtChannelsSynchronizer, which
/// the server also has synchronize its real-time channels).
/// </summary>
public interface ArchiveInfoSender
{
}

/// <summary>
/// Brings the real-time channels in line with the channels' configuration when the server is built: a live channel
/// whose configuration is gone is removed.
/// </summary>
public class RtChannelsSynchronizer : ArchiveInfoSender
{
	private readonly Gardalor.RealTimeFrameProviding.IRtChannelsProvider _rtChannelsProvider;
	private readonly Gardalor.RealTimeFrameProviding.IRtChannelsController _rtChannelsController;
	private readonly Gardalor.Config.IChannelsConfigReader _channelsConfigReader;

	public RtChannelsSynchronizer(Gardalor.RealTimeFrameProviding.IRtChannelsProvider rtChannelsProvider,
		Gardalor.RealTimeFrameProviding.IRtChannelsController rtChannelsController, Gardalor.Config.IChannelsConfigReader channelsConfigReader)
	{
		_rtChannelsProvider = rtChannelsProvider;
		_rtChannelsController = rtChannelsController;
		_channelsConfigReader = channelsConfigReader;
	}

	public void Synchronize()
	{
		foreach (var channel in _rtChannelsProvider.GetAllRealTimeCameraChannels().ToArray())
			if (_channelsConfigReader.FindChannelConfig(channel.ChannelId) == null)
				_rtChannelsController.RemoveRtChannel(channel.ChannelId);
	}
}

/// <summary>
/// The archive's drives service as the server's connection to the machine hands it over: the drives the archive
/// lies on (ArchiveDrivesService), for the archive and its config loader.
/// </summary>
public class ArchiveProcessor : ArchiveDrivesService
{
	/// <summary>
	/// Called when an archive drive is a network drive (ServerHost.EnsureArchiveDrivesOnNetwork): the drives are
	/// those the system has mounted (GetDrives), so the processor holds no connection of its own to close.
	/// </summary>
	public void Shutdown()
	{
	}
}

namespace Gardalor.ConfigProviding
{
	/// <summary>
	/// The archive info of this server as it goes to the configuration storage: read from the archive
	/// (IArchiveContext) under this server's id (ISingleServerConfigReader).
	/// </summary>
	public class ArchiveInfoToStorageSender
	{
		private readonly IArchiveContext _archiveContext;
		private readonly ISingleServerConfigReader _singleServerConfigReader;

		public ArchiveInfoToStorageSender(IArchiveContext archiveContext, ISingleServerConfigReader singleServerConfigReader)
		{
			if (archiveContext == null)
				throw new ArgumentNullException("archiveContext");
			if (singleServerConfigReader == null)
				throw new ArgumentNullException("singleServerConfigReader");
			_archiveContext = archiveContext;
			_singleServerConfigReader = singleServerConfigReader;
		}

		/// <summary>
		/// Called when the server stops. The sender sends nothing on its own (no timer or thread of its own), so
		/// there is nothing to stop.
		/// </summary>
		public void Stop()
		{
		}
	}
}

/// <summary>
/// What the archive's thinning plans of the channels are built against (ThinningPlan.GetThinningsPlanForChannel):
/// the features the licence leaves out.
/// </summary>
public class ArchiveQueue : DisabledFeatures
{
	public ArchiveQueue(bool archiveThinningDisabled) : base(archiveThinningDisabled)
	{
	}
}

/// <summary>
/// The thinning settings applied to the thinning plan of a replication channel: the one rule of its plan, thinning
/// off with no depth range of its own (the replicated archive keeps what the source archive keeps).
/// </summary>
public class ReplicationOptions : ThinningRule
{
	public static readonly ReplicationOptions NoThinning = new ReplicationOptions();

	private ReplicationOptions() : base(ThinningLayer.Disabled, PointD.NoneCoords)
	{
	}
}

/// <summary>
/// The replication side of the server, built when the server is constructed.
/// </summary>
public class ReplicationWorker
{
}

/// <summary>
/// The source of the channels' frames for the server's stream server (LicenseMonitor): the archive frames receiver
/// fabric RtspServerHost takes.
/// </summary>
public interface ArchiveScheduler : ArchiveFramesReceiverFabric
{
	/// <summary>The recorded fragments of the archive ("exportarchive" asks whether a stretch holds any).</summary>
	IFragmentsProvider CreateFragmentsReceiver(Gardalor.AuthInfo authInfo);
}

/// <summary>
/// The source of the channels' frame providers and recorders (ChannelMonitor, the channel recorders): the channels'
/// decoding service (IChannelBindingSource) under the name ServerHost.9 hands it to the stream server by.
/// </summary>
public interface ArchiveWriterFactory : IChannelBindingSource
{
}

/// <summary>
/// What the channels' archive descriptors and database channels are made with.
/// </summary>
public class ChannelArchiveContext
{
}

/// <summary>
/// The archive cleanup sender of the server, released when the server stops.
/// </summary>
public class ArchiveCleaner
{
}
