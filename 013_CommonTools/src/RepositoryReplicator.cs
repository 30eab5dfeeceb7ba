/*
 * Brings the primary store of a data source up to date from its secondary store. Synchronize runs
 * the steps in a fixed order: Sync reads both stores' counts and latest timestamps, Diff stops
 * early when they match, UpdatePrimaryKeys finds keys that exist on only one side, DeleteData
 * hands keys missing remotely to the primary's UpdateDetections, and TryReplicateRecords copies
 * newly added records. The steps pass results to each other through the cached counts, timestamps
 * and key lists, so each one relies on the step before it. Every step first waits for a connection
 * and retries after an exception only while that connection is down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Gardalor;

internal class RepositoryReplicator
{
	private const int CONNECT_TIMEOUT = 30_000;
	private const int COPYING_BATCH_SIZE = 50;

	private readonly string             _dataSourceId;
	private readonly IMcLogger          _logger;
	private readonly ITrajectoryStore   _localPkRepository;
	private readonly ITrajectoryStore   _remotePkRepository;
	private readonly ConnectionPair     _dataSourcesRepository;

	/// <summary>
	/// Latest timestamps and record counts from the last Sync; DeleteData refreshes _localMax, and
	/// InternalReplicate starts from it.
	/// </summary>
	private DateTime _localMax;
	private DateTime _remoteMax;
	private int      _localTotalCount;
	private int      _remoteTotalCount;

	/// <summary>
	/// Filled by DetectPrimaryKeysChanges: keys that exist only locally and keys that exist only
	/// remotely.
	/// </summary>
	private readonly List <IDetectedObject> _remoteDeletedKeys = new List <IDetectedObject>();
	private readonly List <IDetectedObject> _remoteAddedKeys   = new List <IDetectedObject>();

	public RepositoryReplicator(string dsId, IStorageProvider factory, ConnectionPair dsFullProvider, IMcLogger logger)
	{
		_dataSourceId = dsId;
		_logger = logger;
		// The secondary connection backs the remote store and the primary connection backs the
		// local store; records flow from remote to local.
		_remotePkRepository = factory.OpenStore (dsId, dsFullProvider.Secondary);
		_localPkRepository = factory.OpenStore (dsId, dsFullProvider.Primary);
		_dataSourcesRepository = dsFullProvider;
	}

	/// <summary>
	/// Returns false when a step fails or is cancelled, and true when the stores already match or
	/// every step succeeds.
	/// </summary>
	public bool Synchronize (CancellationToken ct)
	{
		if (!Sync (ct))
			return false;

		// Diff returning false means counts and timestamps already match, which counts as success.
		if (!Diff())
			return true;

		if (!UpdatePrimaryKeys(ct))
			return false;

		if (!DeleteData(ct))
			return false;

		return TryReplicateRecords (ct);
	}

	private bool Diff()
	{
		if (_localTotalCount != _remoteTotalCount)
		{
			_logger.LogInfo ($"[{_dataSourceId}]: Desync detected: Records counts aren't equals.");
			return true;
		}

		if (_localMax != _remoteMax)
		{
			_logger.LogInfo ($"[{_dataSourceId}]: Desync detected: Timestamps aren't equals.");
			return true;
		}
		_logger.LogInfo ($"[{_dataSourceId}]: End replication: Records counts and timestamps are equals.");
		return false;
	}

	/// <summary>
	/// The retry pattern shared by all four steps: each pass waits up to CONNECT_TIMEOUT ms for a
	/// connection. An exception while the connection is down loops back to wait again; an exception
	/// while it is up is logged and ends the step with false.
	/// </summary>
	private bool Sync (CancellationToken ct)
	{
		while (!ct.IsCancellationRequested)
		{
			if (!_dataSourcesRepository.WaitForConnection (CONNECT_TIMEOUT, ct))
			{
				_logger.LogError ($"[{_dataSourceId}]: Could not connect to db for repositories info (44C27688-066A-4C0F-A8AA-4412E7E7C672)");
				break;
			}

			try
			{
				_remoteMax = _remotePkRepository.GetTimestamp ();
				_localMax = _localPkRepository.GetTimestamp ();
				_remoteTotalCount = _remotePkRepository.GetCount ();
				_localTotalCount  = _localPkRepository.GetCount ();
				_logger.LogInfo ($"[{_dataSourceId}]: Success update repositories infos:" +
								Environment.NewLine + $"Max Remote Timestamp: {_remoteMax}, Max Local Timestamp: {_localMax}" +
								Environment.NewLine + $"Remote Records Count: {_remoteTotalCount}, Local Records Count: {_localTotalCount}");
				return true;
			}
			catch (Exception e)
			{
				// A lost connection makes the failure look transient, so the loop retries after
				// reconnecting.
				if (!_dataSourcesRepository.IsConnected)
					continue;

				_logger.LogException (e, $"[{_dataSourceId}]: Error while collect repositories info (450D414A-D774-46C5-A30A-6DBCB91A2DAD)");
				break;
			}
		}

		return false;
	}

	private bool UpdatePrimaryKeys (CancellationToken token)
	{
		while (!token.IsCancellationRequested)
		{
			if (!_dataSourcesRepository.WaitForConnection (CONNECT_TIMEOUT, token))
			{
				_logger.LogError ($"[{_dataSourceId}]: Could not connect to db for primary keys (08C30769-FEA5-4D5A-AAD5-49FB7BB88CBB)");
				break;
			}

			try
			{
				DetectPrimaryKeysChanges ();
				return true;
			}
			catch (Exception e)
			{
				if (!_dataSourcesRepository.IsConnected)
					continue;

				_logger.LogException (e, $"[{_dataSourceId}]: Error while update primary keys (B775EEDB-8C99-4C77-B8E2-15BA670A7655)");
				break;
			}
		}

		return false;
	}

	private bool DeleteData (CancellationToken token)
	{
		while (!token.IsCancellationRequested)
		{
			if (!_dataSourcesRepository.WaitForConnection (CONNECT_TIMEOUT, token))
			{
				_logger.LogError ($"[{_dataSourceId}]: Could not connect to db for delete records (75FF41B4-7C02-40FE-B8E0-139C5CCDFC89)");
				break;
			}

			try
			{
				// When no keys are missing on the secondary there is nothing to send, which counts
				// as success.
				if (!_remoteDeletedKeys.Any())
					return true;

				_localPkRepository.UpdateDetections (_remoteDeletedKeys);
				_remoteDeletedKeys.Clear ();
				// Re-read so that InternalReplicate starts from the local timestamp as it stands
				// after the update.
				_localMax = _localPkRepository.GetTimestamp ();
				_logger.LogInfo ($"[{_dataSourceId}]: Success delete records. New Max Local Timestamp: {_localMax}");
				return true;
			}
			catch (Exception e)
			{
				if (!_dataSourcesRepository.IsConnected)
					continue;

				_logger.LogException (e, $"[{_dataSourceId}]: Error while delete records (443408E2-4629-4BFA-8D00-E6F63D8101B8)");
				break;
			}
		}

		return false;
	}

	public bool TryReplicateRecords (CancellationToken token)
	{
		while (!token.IsCancellationRequested)
		{
			if (!_dataSourcesRepository.WaitForConnection (CONNECT_TIMEOUT, token))
			{
				_logger.LogError ($"[{_dataSourceId}]: Could not connect to db for replicate records (F14B3552-D3EF-4B61-91F1-62F1643EA3E6)");
				break;
			}

			try
			{
				InternalReplicate (token);
				return true;
			}
			catch (Exception e)
			{
				if (!_dataSourcesRepository.IsConnected)
					continue;

				_logger.LogException (e, $"[{_dataSourceId}]: Error while replicate records (9DC905D3-BB62-48CE-9042-17573828D13F)");
				break;
			}
		}
		return false;
	}

	/// <summary>
	/// Except compares through Equals(object) and GetHashCode, so NewPrimaryKey keys match by Guid;
	/// Except also drops duplicates.
	/// </summary>
	private void DetectPrimaryKeysChanges()
	{
		_remoteDeletedKeys.Clear ();
		_remoteAddedKeys.Clear ();

		var remotePrimarysList = _remotePkRepository.GetDetections ().ToList ();
		var localPrimarysList = _localPkRepository.GetDetections ().ToList ();

		// Keys found only in the local list count as deleted remotely; keys found only in the
		// remote list count as added.
		var deleted         = localPrimarysList.Except (remotePrimarysList).ToList ();
		var added           = remotePrimarysList.Except (localPrimarysList).ToList ();

		_remoteDeletedKeys.AddRange (deleted);
		_remoteAddedKeys.AddRange (added);

		_logger.LogInfo ($"[{_dataSourceId}]: Success updated primary keys changes:" +
						 Environment.NewLine + $"Remote Deleted Keys count: {_remoteDeletedKeys.Count}, " +
						 Environment.NewLine + $"Remote Added Keys Count: {_remoteAddedKeys.Count}");
	}

	private void InternalReplicate (CancellationToken ct)
	{
		// Starts LookbackWindow ms before the local latest timestamp, so a local latest of
		// 10:05:00 gives a start of 10:00:00. A value of DateTime.MinValue is left as it is,
		// because subtracting from it would throw.
		var startTime = _localMax;
		if (startTime != DateTime.MinValue)
			startTime -= TimeSpan.FromMilliseconds (ReplicationConstants.LookbackWindow);

		// The value from GetIndexAt is used as the number of records to process from startTime
		// onward.
		var recordsCount = _remotePkRepository.GetIndexAt (startTime);
		var copiedCount = 0;

		_logger.LogInfo ($"[{_dataSourceId}]: Start copy data. " +
						 $"StartTime: {startTime}, records count for copy: {recordsCount}");

		while (copiedCount < recordsCount)
		{
			if (ct.IsCancellationRequested)
				break;

			// copiedCount doubles as the offset, so each batch reads the next COPYING_BATCH_SIZE
			// records after those already processed.
			var batchList = _remotePkRepository.GetObjectsInRange (startTime, copiedCount, COPYING_BATCH_SIZE).ToList ();
			// An empty batch ends the loop even if recordsCount has not been reached, so the loop
			// cannot spin forever.
			if (!batchList.Any ())
				break;

			var cameraBatchList = new List<ITimestampedDetection> ();
			var eventBatchList  = new List<ITimestampedDetection> ();

			foreach (var record in batchList)
			{
				// Records whose keys are not newly added are already in the primary and are kept;
				// only added keys go to AddObjects.
				if (!_remoteAddedKeys.Contains (record.Detection))
				{
					cameraBatchList.Add (record);
					continue;
				}

				eventBatchList.Add (record);
			}

			// Checked again before writing, so a run cancelled at this point adds nothing from the
			// batch.
			if (ct.IsCancellationRequested)
				break;

			// Skipped records still advance copiedCount so the offset moves past them; the final
			// total therefore counts records processed, not only those written.
			copiedCount += cameraBatchList.Count;

			_localPkRepository.AddObjects (eventBatchList);
			copiedCount += eventBatchList.Count;

			_logger.LogDebug ($"[{_dataSourceId}]: Replication Progress: {copiedCount}/{recordsCount}");
		}

		_logger.LogInfo ($"[{_dataSourceId}]: Success replicate records:" +
						 Environment.NewLine + $"Total Replicated Count: {copiedCount}");
	}
}
