/*
 * Keeps the registered archive DB managers, each found by its `Extension`, and runs bulk
 * operations over them: stop-and-wait, flush waits, broadcast delete commands, corruption-tick
 * reset and restart. `AggregateState` folds their save flags into a single tri-state value. A
 * `SaveFailed` from any manager is turned into at most one `Changed` event until `Resume` re-arms
 * it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System;

using Gardalor.RealTimeFrameProviding;

class DbManagerCollection
{
	private readonly object m_syncRoot = new object();
	private readonly List<FirebirdArchiveDbManager> m_dbManagersList = new List<FirebirdArchiveDbManager>();
	public event WorkerCallback Changed;
	/// <summary>
	/// This flag is guarded by `m_syncRoot`. It is set on the first save failure and cleared only
	/// by `Resume`.
	/// </summary>
	private bool m_backupRequested;


	public void RegisterDbManager(FirebirdArchiveDbManager dbManager)
	{
		m_dbManagersList.Add(dbManager);
		// Subscribing here is what routes any manager's save failure into `Changed`.
		dbManager.SaveFailed += OnBackupRequested;
	}

	public FirebirdArchiveDbManager GetDbManager(EventGenerationFrequency frequency)
	{
		// Infinite maps to FDB2, PerHour to FDB1 and PerDay to FDBMF. Any other frequency maps to
		// FDB0. FDBU is never returned here.
		return frequency == EventGenerationFrequency.Infinite ? Fdb2Manager : frequency == EventGenerationFrequency.PerHour ? Fdb1Manager : frequency == EventGenerationFrequency.PerDay ? FdbmfManager : Fdb0Manager;
	}

	public FirebirdArchiveDbManager Fdb2Manager
	{
		// `SingleOrDefault` returns null when no manager has this extension and throws if two do.
		get { return m_dbManagersList.SingleOrDefault(x => x.Extension == "FDB2"); }
	}

	public FirebirdArchiveDbManager Fdb1Manager
	{
		get { return m_dbManagersList.SingleOrDefault(x => x.Extension == "FDB1"); }
	}

	public FirebirdArchiveDbManager Fdb0Manager
	{
		get { return m_dbManagersList.SingleOrDefault(x => x.Extension == "FDB0"); }
	}

	public FirebirdArchiveDbManager FdbuManager
	{
		get { return m_dbManagersList.SingleOrDefault(x => x.Extension == "FDBU"); }
	}

	public FirebirdArchiveDbManager FdbmfManager
	{
		get { return m_dbManagersList.SingleOrDefault(x => x.Extension == "FDBMF"); }
	}

	public List<FirebirdArchiveDbManager> GetManagers()
	{
		// Returns a new list, so callers can enumerate it while registration continues.
		return m_dbManagersList.ToList();
	}

	public bool? AggregateState
	{
		get
		{
			lock (this)
			{
				if (m_dbManagersList.Any(x => x == null))
				{
					return null;
				}
				// A true `SaveHealth` or `SaveStalled` on any manager wins over false ones. The
				// result is null when the list is empty, when it contains a null entry, or when
				// all flags are null.
				if (m_dbManagersList.Any(x => x.SaveHealth == true))
				{
					return true;
				}
				if (m_dbManagersList.Any(x => x.SaveStalled == true))
				{
					return true;
				}
				if (m_dbManagersList.Any(x => x.SaveHealth == false))
				{
					return false;
				}
				if (m_dbManagersList.Any(x => x.SaveStalled == false))
				{
					return false;
				}
				return null;
			}
		}
	}

	public void Resume()
	{
		// The flag is cleared before the managers restart, so the next save failure raises
		// `Changed` again.
		lock (m_syncRoot)
			m_backupRequested = false;
		foreach (FirebirdArchiveDbManager dbManager in m_dbManagersList)
			dbManager.Start();
	}

	/// <summary>
	/// Only asks every manager to stop. It does not wait.
	/// </summary>
	public void Start()
	{
		foreach (FirebirdArchiveDbManager dbManager in m_dbManagersList)
			dbManager.RequestStop();
	}

	public bool WaitForStop(int timeout)
	{
		// Every manager must be registered, or the null property throws. All stops are requested
		// first so the managers wind down together. The non-short-circuit `&` makes every wait
		// run, and the waits happen one after another.
		Fdb0Manager.RequestStop();
		Fdb1Manager.RequestStop();
		Fdb2Manager.RequestStop();
		FdbuManager.RequestStop();
		FdbmfManager.RequestStop();
		return Fdb0Manager.StopAndWait(timeout) &
			Fdb1Manager.StopAndWait(timeout) &
			Fdb2Manager.StopAndWait(timeout) &
			FdbuManager.StopAndWait(timeout) &
			FdbmfManager.StopAndWait(timeout);
	}

	public bool WaitUntilReady()
	{
		ManualResetEvent fdb0 = Fdb0Manager.EnqueueFlushEvent();
		ManualResetEvent fdb1 = Fdb1Manager.EnqueueFlushEvent();
		ManualResetEvent fdb2 = Fdb2Manager.EnqueueFlushEvent();
		ManualResetEvent fdbu = FdbuManager.EnqueueFlushEvent();
		ManualResetEvent fdbmf = FdbmfManager.EnqueueFlushEvent();
		// Each event gets up to 30 s, and the result is true only if all five were signalled.
		if (fdb0.WaitOne(30000) & fdb1.WaitOne(30000) & fdb2.WaitOne(30000) & fdbu.WaitOne(30000) & fdbmf.WaitOne(30000))
			return true;
		else return false;
	}

	public bool BroadcastRequest(string clusterIDToUpdate, Guid dbIdToUpdate, bool updateOnlyCashData)
	{
		foreach (FirebirdArchiveDbManager dbManager in m_dbManagersList)
		{
			// Every manager receives the same delete command. The method returns true no matter
			// what.
			dbManager.EnqueueCommand(new DeleteArchiveContext { ArchiveName = clusterIDToUpdate, ArchiveId = dbIdToUpdate });
		}
		return true;
	}

	public void Flush()
	{
		foreach (FirebirdArchiveDbManager dbManager in m_dbManagersList)
		{
			// The only action is resetting each manager's corruption tick.
			dbManager.ResetCorruptionTick();
		}
	}

	private void OnBackupRequestedCore()
	{
		Changed?.Invoke();
	}

	private void OnBackupRequested()
	{
		lock (m_syncRoot)
		{
			if (m_backupRequested)
				return;
			m_backupRequested = true;
			// `Changed` is raised while `m_syncRoot` is held, so its handlers run under that lock.
			OnBackupRequestedCore();
		}
	}
}
