using System;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.Config;
using Gardalor.ClientServer;
using Gardalor.ConfigProviding;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// How ChannelAnalyserRegistry makes a channel's analyser: the channel, its saved state and the
/// archive and event objects it works with.
/// </summary>
internal partial class ChannelAnalyser
{
	private ChannelAnalyserState _analyserState;
	private ArchiveWriter _archiveWriter;
	private ArchiveSynchronizer _archiveSynchronizer;
	private ServerEventReceiver _serverEventReceiver;
	private bool _isReserved;
	private IReplicationArchiveProvider _replicationArchiveProvider;
	private AnalystToolSet _analystToolSet;
	private IMultiServerConfigReader _multiServerConfigReader;
	private IChannelsConfigReader _channelsConfigReader;

	/// <summary>
	/// A channel with no saved state starts from a new one (no tour running).
	/// </summary>
	public static ChannelAnalyser CreateAnalyser(SecChannel channelDef,
		ChannelAnalyserState analyserState,
		ArchiveWriter archiveWriter,
		ArchiveSynchronizer archiveSynchronizer,
		ServerEventReceiver serverEventReceiver,
		bool isReserved,
		IReplicationArchiveProvider replicationArchiveProvider,
		AnalystToolSet analystToolSet,
		IMultiServerConfigReader multiServerConfigReader,
		IChannelsConfigReader channelsConfigReader)
	{
		if (channelDef == null)
			throw new ArgumentNullException("channelDef");

		return new ChannelAnalyser
		{
			_channelDef = channelDef,
			_analyserState = analyserState ?? new ChannelAnalyserState(),
			_archiveWriter = archiveWriter,
			_archiveSynchronizer = archiveSynchronizer,
			_serverEventReceiver = serverEventReceiver,
			_isReserved = isReserved,
			_replicationArchiveProvider = replicationArchiveProvider,
			_analystToolSet = analystToolSet,
			_multiServerConfigReader = multiServerConfigReader,
			_channelsConfigReader = channelsConfigReader
		};
	}
}
