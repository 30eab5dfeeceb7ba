/*
 * Keeps a server's channel analysers in three dictionaries keyed by channel Id, one each for
 * common, reserved and replication channels, all guarded by one lock object. The constructor
 * builds the config readers and a shared tool set. InitializeAnalysersFabric then supplies the
 * archive writer, synchronizer and replication provider. CreateAndAddChannelAnalyser combines
 * these with any saved channel state to build an analyser and file it by channel type. The
 * remaining methods look up, list, start, stop or remove analysers in one group or in all groups,
 * under the lock, and stopping goes through StopAnalyser, which waits up to a minute before
 * forcing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Gardalor;
using Gardalor.Archiving;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.Analysis;
using Gardalor.ClientServer;

partial class ChannelAnalyserRegistry : IChannelAnalysers, IAnalyserHost, Gardalor.IService {

	/// <summary>
	/// Guards the three dictionaries and the _analysisEnabled flag, and is held for the whole of
	/// each bulk operation, including the waits inside StopAnalyser, so other registry calls block
	/// until it is released.
	/// </summary>
	private readonly object _syncRoot = new object();
	private bool _isActive;
	private bool _isInitialized;
	private ArchiveWriter _archiveWriter;
	private ArchiveSynchronizer _archiveSynchronizer;
	private IReplicationArchiveProvider _replicationArchiveProvider;

	/// <summary>
	/// Each dictionary holds at most one analyser per channel Id, and an older analyser replaced
	/// under the same Id is disposed first.
	/// </summary>
	private readonly Dictionary<Guid, ChannelAnalyser> _commonAnalysers;
	private readonly Dictionary<Guid, ChannelAnalyser> _reservedAnalysers;
	private readonly Dictionary<Guid, ChannelAnalyser> _replicationAnalysers;

	private readonly ServerStateHolder _serverStatesManager;

	private readonly IMultiServerConfigReader _multiServerConfigReader;
	private readonly IChannelsConfigReader _channelsConfigReader;

	private readonly AnalystToolSet _analystToolSet;

	public bool IsActive {
		get { return _isActive; }
		private set { _isActive = value; }
	}

	public ChannelAnalyserRegistry(ICommonConfigReader
		 commonConfigReader,
		 ClientNetworkSystemFabric archiveEventsReaderFactory,
		 ServerStateHolder serverStatesManager) {
		if (commonConfigReader == null) {
			throw new ArgumentNullException( @"commonConfigReader" );
		}

		if (archiveEventsReaderFactory == null) {
			throw new ArgumentNullException( @"archiveEventsReaderFactory" );
		}

		_serverStatesManager = serverStatesManager;

		// One archive events reader is created here and shared through _analystToolSet by every
		// analyser this registry builds.
		var archiveEventsReader = archiveEventsReaderFactory.CreateArchiveEventsReader();

		_commonAnalysers = new Dictionary<Guid, ChannelAnalyser>();
		_reservedAnalysers = new Dictionary<Guid, ChannelAnalyser>();
		_replicationAnalysers = new Dictionary<Guid, ChannelAnalyser>();

		// Both config readers wrap the same commonConfigReader, and the same instances are passed
		// to each new analyser.
		_channelsConfigReader = new ChannelsConfigReader( commonConfigReader );
		_multiServerConfigReader = new MultiServerConfigReader( commonConfigReader );

		_analystToolSet = new AnalystToolSet(commonConfigReader,
			archiveEventsReader);
	}
	public void InitializeAnalysersFabric( ArchiveWriter archiveWriter, ArchiveSynchronizer archiveSynchronizing, IReplicationArchiveProvider replicationArchiveProvider ) {
		// A second call only logs and returns, keeping the references from the first call.
		if (_isInitialized) {
			ErrorLogger.LogError( @"Already initialized" );
			return;
		}
		if (archiveWriter == null) {
			throw new ArgumentNullException( @"archiveWriter" );
		}

		if (archiveSynchronizing == null) {
			throw new ArgumentNullException( @"archiveSynchronizing" );
		}
		if (replicationArchiveProvider == null) {
			throw new ArgumentNullException( @"replicationArchiveProvider" );
		}
		// Assignment happens only after all three null checks pass, so a throwing call stores
		// nothing and leaves _isInitialized false.
		_archiveWriter = archiveWriter;
		_archiveSynchronizer = archiveSynchronizing;
		_replicationArchiveProvider = replicationArchiveProvider;
		_isInitialized = true;
	}
	public ChannelAnalyser CreateAndAddChannelAnalyser( Guid channelId,
		 Gardalor.RealTimeFrameProviding.ServerEventReceiver serverEventReceiver, GardalorServer.ChannelInServerType channelType ) {
		if (serverEventReceiver == null) {
			throw new ArgumentNullException( @"serverEventReceiver" );
		}

		var channelFullDesc = _channelsConfigReader.FindChannelConfig( channelId );
		if (channelFullDesc == null) {
			throw new GardalorException(string.Format(
				@"Channel not found. ID: {0}", channelId ));
		}

		var channelDesc = channelFullDesc.ChDef;

		ChannelAnalyserState analyserState = null;

		// The saved state is scanned for a tuple whose first item equals the channel Id, and the
		// first match wins; with no match, analyserState stays null and CreateAnalyser gets null.
		var serverState = _serverStatesManager.GetSaveableState();


		foreach (var channelStateDesc in serverState.ChannelsStates) {
			if (channelStateDesc.Item1 == channelDesc.Id) {
				analyserState = channelStateDesc.Item2;
				break;
			}
		}

		// The reserved flag is true only for Reserved channels; Replication and every other type
		// pass false.
		var analyser = ChannelAnalyser.CreateAnalyser(channelDesc,
			analyserState,
			_archiveWriter,
			_archiveSynchronizer,
			serverEventReceiver,
			channelType == GardalorServer.ChannelInServerType.Reserved,
			_replicationArchiveProvider,
			_analystToolSet,
			_multiServerConfigReader,
			_channelsConfigReader);
			analyser._analysisSwitch._analysisEnabled = _analysisEnabled;

		if (channelType == GardalorServer.ChannelInServerType.Replication) {
			lock (_syncRoot) {
				// The flag is copied again under the lock because SetAnalysersEnabled changes
				// _analysisEnabled only while holding it, so the new analyser gets the latest
				// value before it becomes visible in a dictionary.
				analyser._analysisSwitch._analysisEnabled = _analysisEnabled;
				if (_replicationAnalysers.ContainsKey( channelDesc.Id )
					&& _replicationAnalysers[ channelDesc.Id ] != analyser) {
					ErrorLogger.LogError(
						@"Add replication analyser with the same id, som analyzer will be replaced" );
					_replicationAnalysers[ channelDesc.Id ].Dispose();
				}
				_replicationAnalysers[ channelDesc.Id ] = analyser;
			}
			// Replication analysers return here; any type other than Replication or Reserved falls
			// through to the common dictionary.
			return analyser;
		}

		if (channelType == GardalorServer.ChannelInServerType.Reserved) {
			lock (_syncRoot) {
				analyser._analysisSwitch._analysisEnabled = _analysisEnabled;
				if (_reservedAnalysers.ContainsKey( channelDesc.Id )
					&& _reservedAnalysers[ channelDesc.Id ] != analyser) {
					ErrorLogger.LogError(
						@"Add reserved analyser with the same id, som analyzer will be replaced" );
					_reservedAnalysers[ channelDesc.Id ].Dispose();
				}
				_reservedAnalysers[ channelDesc.Id ] = analyser;
			}
		} else {
			lock (_syncRoot) {
				analyser._analysisSwitch._analysisEnabled = _analysisEnabled;
				if (_commonAnalysers.ContainsKey( channelDesc.Id )
					&& _commonAnalysers[ channelDesc.Id ] != analyser) {
					ErrorLogger.LogError(
						@"Add common analyser with the same id, som analyzer will be replaced" );
					_commonAnalysers[ channelDesc.Id ].Dispose();
				}
				_commonAnalysers[ channelDesc.Id ] = analyser;

			}
		}

		return analyser;
	}
	/// <summary>
	/// Returns a snapshot list of all three groups taken under the lock, so later additions or
	/// removals do not show in it.
	/// </summary>
	public IReadOnlyCollection<ChannelAnalyser> GetAnalysers() {
		lock (_syncRoot) {
			return new System.Collections.ObjectModel.ReadOnlyCollection<ChannelAnalyser> ( GetAllAnalysers() );
		}
	}

	/// <summary>
	/// Snapshot of the common group only.
	/// </summary>
	public IReadOnlyCollection<ChannelAnalyser> GetActiveAnalysers() {
		lock (_syncRoot) {
			return new System.Collections.ObjectModel.ReadOnlyCollection<ChannelAnalyser> ( new List<ChannelAnalyser> ( _commonAnalysers.Values ) );
		}
	}

	/// <summary>
	/// Snapshot of the replication group only.
	/// </summary>
	public IReadOnlyCollection<ChannelAnalyser> GetIdleAnalysers() {
		lock (_syncRoot) {
			return new System.Collections.ObjectModel.ReadOnlyCollection<ChannelAnalyser> ( new List<ChannelAnalyser> ( _replicationAnalysers.Values ) );
		}
	}

	/// <summary>
	/// Snapshot of the reserved group only.
	/// </summary>
	public IReadOnlyCollection<ChannelAnalyser> GetFaultedAnalysers() {
		lock (_syncRoot) {
			return new System.Collections.ObjectModel.ReadOnlyCollection<ChannelAnalyser> ( new List<ChannelAnalyser> ( _reservedAnalysers.Values ) );
		}
	}

	public bool HasAnalyser( Guid channelId ) {
		lock (_syncRoot) {
			return _commonAnalysers.ContainsKey( channelId );
		}
	}

	/// <summary>
	/// Checks only the replication group.
	/// </summary>
	public bool IsChannelRunning( Guid channelId ) {
		lock (_syncRoot) {
			return _replicationAnalysers.ContainsKey( channelId );
		}
	}

	/// <summary>
	/// Checks only the reserved group.
	/// </summary>
	public bool IsChannelStopped( Guid channelId ) {
		lock (_syncRoot) {
			return _reservedAnalysers.ContainsKey( channelId );
		}
	}

	public ChannelAnalyser FindActiveAnalyser( Guid channelId ) {
		// This reads the dictionary while holding _syncRoot.
		lock (_syncRoot) {
			// Unlike FindOrCreateAnalyser, a missing Id throws GardalorException instead of
			// returning null.
			if (!_commonAnalysers.ContainsKey( channelId )) {
				throw new GardalorException(string.Format(@"Analyser not found. ID: {0}", channelId));
			}
			return _commonAnalysers[ channelId ];
		}
	}

	public ChannelAnalyser FindIdleAnalyser( Guid channelId ) {
		lock (_syncRoot) {
			if (!_replicationAnalysers.ContainsKey( channelId )) {
				throw new GardalorException(string.Format(@"Replication analyser not found. ID: {0}", channelId));
			}
			return _replicationAnalysers[ channelId ];
		}
	}

	public ChannelAnalyser FindChannelAnalyser( Guid channelId ) {
		lock (_syncRoot) {
			if (!_reservedAnalysers.ContainsKey( channelId )) {
				throw new GardalorException(string.Format(@"Reservetnion analyser not found. ID: {0}", channelId));
			}
			return _reservedAnalysers[ channelId ];
		}
	}

	/// <summary>
	/// The groups are searched in the order common, replication, reserved, and the first hit is
	/// returned. It returns null when nothing is found and never creates an analyser. It searches
	/// while holding the lock.
	/// </summary>
	public ChannelAnalyser FindOrCreateAnalyser( Guid channelId, bool searchCommon = true, bool searchReserved = false, bool searchReplication = false ) {
		lock (_syncRoot) {
			ChannelAnalyser analyserItem = null;
			if (searchCommon) {
				// A linear scan over the pairs; because keys are unique it finds at most one
				// value, and FirstOrDefault yields null when absent.
				analyserItem = _commonAnalysers.Where( pair => pair.Key == channelId ).Select( pair => pair.Value ).FirstOrDefault();
			}
			if (analyserItem != null) {
				return analyserItem;
			}
			if (searchReplication) {
				analyserItem = _replicationAnalysers.Where( pair => pair.Key == channelId ).Select( pair => pair.Value ).FirstOrDefault();
			}
			if (analyserItem != null) {
				return analyserItem;
			}
			if (searchReserved) {
				analyserItem = _reservedAnalysers.Where( pair => pair.Key == channelId ).Select( pair => pair.Value ).FirstOrDefault();
			}
			return analyserItem;
		}
	}
	public void SetAnalysersEnabled( bool enabled ) {
		lock (_syncRoot) {
			// Stored so analysers created later by CreateAndAddChannelAnalyser start with the same
			// setting.
			_analysisEnabled = enabled;
			foreach (var item in GetAllAnalysers()) {
				item._analysisSwitch._analysisEnabled = enabled;
			}
		}
	}

	/// <summary>
	/// Calls Start on every analyser in the order common, reserved, replication.
	/// </summary>
	public void StartAll() {
		lock (_syncRoot) {
			foreach (var item in GetAllAnalysers()) {
				item.Start();
			}
		}
	}

	public void StopAll() {
		lock (_syncRoot) {
			// Calls Start, not a stop, on each common analyser.
			foreach (var item in _commonAnalysers.Values) {
				item.Start();
			}
		}
	}

	public void Reinitialize() {
		lock (_syncRoot) {
			// Calls Start on each reserved analyser.
			foreach (var item in _reservedAnalysers.Values) {
				item.Start();
			}
		}
	}

	public void Shutdown() {
		lock (_syncRoot) {
			// Calls Start on each replication analyser.
			foreach (var item in _replicationAnalysers.Values) {
				item.Start();
			}
		}
	}
	public void StopChannel( Guid channelId ) {
		lock (_syncRoot) {
			if (!_commonAnalysers.ContainsKey( channelId )) {
				throw new GardalorException(string.Format(@"Analyser not found. ID: {0}", channelId));
			}

			// The analyser is stopped before removal, so it stays registered until StopAnalyser
			// returns, which can take up to a minute.
			StopAnalyser( _commonAnalysers[ channelId ] );
			_commonAnalysers.Remove( channelId );
		}
	}

	public void StartChannel( Guid channelId ) {
		lock (_syncRoot) {
			if (!_reservedAnalysers.ContainsKey( channelId )) {
				throw new GardalorException(string.Format(@"Analyser not found. ID: {0}", channelId));
			}

			// Stops and removes the reserved analyser for this Id; a missing Id throws before
			// anything changes.
			StopAnalyser( _reservedAnalysers[ channelId ] );
			_reservedAnalysers.Remove( channelId );
		}
	}

	public void RestartChannel( Guid channelId ) {
		lock (_syncRoot) {
			if (!_replicationAnalysers.ContainsKey( channelId )) {
				throw new GardalorException(string.Format(@"Analyser not found. ID: {0}", channelId));
			}

			// Stops and removes the replication analyser for this Id.
			StopAnalyser(_replicationAnalysers[channelId] );
			_replicationAnalysers.Remove(channelId );
		}
	}

	public void Pause() {
		lock (_syncRoot) {
			// Stops every common analyser one after another, each waiting up to a minute, while
			// the lock is held.
			foreach (var item in _commonAnalysers.Values) {
				StopAnalyser( item );
			}

			// Cleared after the loop because removing entries inside the foreach would make the
			// enumerator throw InvalidOperationException.
			_commonAnalysers.Clear();
		}
	}

	public void Resume() {
		lock (_syncRoot) {
			// Stops every reserved analyser, then clears the group.
			foreach (var item in _reservedAnalysers.Values) {
				StopAnalyser(item );
			}

			_reservedAnalysers.Clear();
		}
	}

	public void Flush() {
		lock (_syncRoot) {
			// Stops every replication analyser, then clears the group.
			foreach (var item in _replicationAnalysers.Values) {
				StopAnalyser(item );
			}

			_replicationAnalysers.Clear();
		}
	}

	public void SetChannelLimit(int timeout) {
		// One deadline is shared by all analysers: with timeout 5000, if the first StopAndWait
		// uses 3000 ms the next gets about 2000, and once the budget is spent the rest are
		// skipped. A timeout of zero or less stops none. The subtraction stays correct across
		// TickCount wrap-around in an unchecked context.
		var endTime = Environment.TickCount + timeout;

		lock (_syncRoot) {
			foreach (var item in GetAllAnalysers()) {
				var delay = endTime - Environment.TickCount;
				if (delay > 0) {
					item.StopAndWait( delay );
				}
			}
		}
	}

	public void HaltReplicationAnalyser( Guid channelId ) {
		lock (_syncRoot) {
			if (!_replicationAnalysers.ContainsKey( channelId )) {
				throw new GardalorException(string.Format(@"Replication analyser not found. ID: {0}", channelId));
			}

			// Unlike RestartChannel, the halted analyser stays registered in the replication
			// group.
			_replicationAnalysers[ channelId ].Halt();
		}
	}

	/// <summary>
	/// Reads the dictionaries without locking, so callers must already hold _syncRoot, as all
	/// callers here do; the new list lets them iterate while the dictionaries stay untouched.
	/// </summary>
	private List<ChannelAnalyser> GetAllAnalysers() {

		var result = new List<ChannelAnalyser>();
		
		result.AddRange( _commonAnalysers.Values );
		result.AddRange( _reservedAnalysers.Values );
		result.AddRange( _replicationAnalysers.Values );

		return result;
	}

	private void StopAnalyser( ChannelAnalyser analyser ) {
		// StopAndWait gets 60000 ms (one minute), and ForceStop runs only when it returns false.
		if (!analyser.StopAndWait(60000)) {
			analyser.ForceStop();
		}
	}
}
